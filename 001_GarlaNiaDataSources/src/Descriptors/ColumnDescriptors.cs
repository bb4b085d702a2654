using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;


namespace GarlaNia.DataSources.Descriptors
{
  public class ColumnDescriptors : List<ColumnDescriptor>
  {
    #region Methods
    /// <summary>Finds a ColumnDescriptor by its property name</summary>
    public ColumnDescriptor? FindByPropertyName(String pPropertyName)
    {
      // All three lookups return the first match in list order, or null if there is none.
      // Comparisons are exact and case-sensitive.
      foreach (ColumnDescriptor lCD in this)
      {
        if (lCD.PropertyInfo.Name == pPropertyName)
          return lCD;
      }
      return null;
    }

    /// <summary>Finds a ColumnDescriptor by its column name</summary>
    public ColumnDescriptor? FindByColumnName(String pColumnName)
    {
      foreach (ColumnDescriptor lCD in this)
      {
        if (lCD.ColumnName == pColumnName)
          return lCD;
      }
      return null;
    }
    /// <summary>Returns the first primary key, or null if not found</summary>
    public ColumnDescriptor? FirstPrimaryKey()
    {
      foreach (ColumnDescriptor lCD in this)
      {
        if (lCD.IsPrimaryKey)
          return lCD;
      }
      return null;
    }
    #endregion
  }
}
