/*
 * Pins the behaviour of four Misc helpers. GetConnectionString reads a named connection string,
 * maps its provider to a DbConnectionType, and throws ArgumentException for an absent name.
 * ApplyValueToPropertyInfo converts database and form values into typed properties. GetIsSortable
 * and GetTableNameFromAttribute are checked case by case.
 */
using System;
using System.Data;
using GarlaNia.DataSources;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.Descriptors;
using Xunit;

namespace BackEnd.Tests.DataSources
{
  /// <summary>
  /// The rules of GarlaNia.DataSources.Descriptors.Misc that the EntityDAOs, data contexts and
  /// descriptors rest on.
  /// </summary>
  public class DataSourcesMiscTests
  {
    public enum Color { Red, Blue }

    public class Row
    {
      public int Id { get; set; }
      public int? Count { get; set; }
      public DateTime When { get; set; }
      public Color Color { get; set; }
      public string Name { get; set; }
    }

    /// <summary>
    /// Each row names an entry of the test assembly's config whose value must be "Data Source="
    /// plus that name; the SQLite row expects Unknown rather than an error.
    /// </summary>
    [Theory]
    [InlineData("DataSourcesTests.Sql", DbConnectionType.Sql)]
    [InlineData("DataSourcesTests.NoProvider", DbConnectionType.Sql)]
    [InlineData("DataSourcesTests.OleDb", DbConnectionType.OleDb)]
    [InlineData("DataSourcesTests.Sqlite", DbConnectionType.Unknown)]
    public void GetConnectionStringReadsConfigAndProvider(string pName, DbConnectionType pExpected)
    {
      DbConnectionType lType;
      Assert.Equal("Data Source=" + pName, Misc.GetConnectionString(pName, out lType));
      Assert.Equal(pExpected, lType);
      Assert.Throws<ArgumentException>(() => Misc.GetConnectionString("DataSourcesTests.Missing", out lType));
    }

    [Fact]
    public void ApplyValueToPropertyInfoConvertsFormAndDbValues()
    {
      // Each call covers one conversion: a long into an int, "" into a null int?, a date string
      // into a DateTime, an enum name into its value, and DBNull into null. Count starts at 3, so
      // its null proves the empty string cleared it, and the last call shows "7" still fills the
      // nullable.
      Row lRow = new Row { Count = 3, Name = "x" };
      Misc.ApplyValueToPropertyInfo(lRow, typeof(Row).GetProperty("Id"), 12L);           // a SQLite integer
      Misc.ApplyValueToPropertyInfo(lRow, typeof(Row).GetProperty("Count"), "");         // an empty form field
      Misc.ApplyValueToPropertyInfo(lRow, typeof(Row).GetProperty("When"), "2024-01-05");
      Misc.ApplyValueToPropertyInfo(lRow, typeof(Row).GetProperty("Color"), "Blue");
      Misc.ApplyValueToPropertyInfo(lRow, typeof(Row).GetProperty("Name"), DBNull.Value);
      Assert.Equal(12, lRow.Id);
      Assert.Null(lRow.Count);
      Assert.Equal(new DateTime(2024, 1, 5), lRow.When);
      Assert.Equal(Color.Blue, lRow.Color);
      Assert.Null(lRow.Name);
      Misc.ApplyValueToPropertyInfo(lRow, typeof(Row).GetProperty("Count"), "7");
      Assert.Equal(7, lRow.Count);
    }

    [Fact]
    public void GetIsSortableNeedsBoundedStringsAndOrderedTypes()
    {
      // A string type sorts only with a bounded length: 50 passes, while 0 and int.MaxValue fail.
      // DateTime and Int32 pass at size 0, and Image and Binary fail.
      Assert.True(Misc.GetIsSortable(SqlDbType.NVarChar, 50));
      Assert.False(Misc.GetIsSortable(SqlDbType.NVarChar, 0));
      Assert.False(Misc.GetIsSortable(SqlDbType.NVarChar, int.MaxValue));
      Assert.True(Misc.GetIsSortable(SqlDbType.DateTime, 0));
      Assert.False(Misc.GetIsSortable(SqlDbType.Image, 0));
      Assert.True(Misc.GetIsSortable(DbType.String, 50));
      Assert.False(Misc.GetIsSortable(DbType.String, 0));
      Assert.True(Misc.GetIsSortable(DbType.Int32, 0));
      Assert.False(Misc.GetIsSortable(DbType.Binary, 0));
    }

    [TableName("EntityTable")] public class EntityWithName { }
    [TableName("MetadataTable")] public class MetadataWithName { }
    [TableName("DAOTable")] public class DAOWithName { }
    public class Plain { }

    [Fact]
    public void GetTableNameFromAttributeTriesEntityThenMetadataThenDAO()
    {
      // Each row drops the source that won before: the entity's TableName wins, then the metadata
      // type's, then the DAO's. A null metadata type is skipped, and with no attribute at all the
      // result is null.
      Assert.Equal("EntityTable", Misc.GetTableNameFromAttribute(typeof(EntityWithName), typeof(MetadataWithName), typeof(DAOWithName)));
      Assert.Equal("MetadataTable", Misc.GetTableNameFromAttribute(typeof(Plain), typeof(MetadataWithName), typeof(DAOWithName)));
      Assert.Equal("DAOTable", Misc.GetTableNameFromAttribute(typeof(Plain), null, typeof(DAOWithName)));
      Assert.Null(Misc.GetTableNameFromAttribute(typeof(Plain), null, null));
    }
  }
}
