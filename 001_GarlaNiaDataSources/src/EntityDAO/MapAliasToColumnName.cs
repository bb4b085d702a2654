using System;
using System.Collections.Generic;

namespace GarlaNia.DataSources.EntityDAO
{
  /// <summary>
  /// This class is only used to make the declaration syntax of alias and actual name
  /// readable.
  /// 
  /// </summary>
  public class MapAliasToColumnName : Dictionary<String,String>
  {
    public MapAliasToColumnName()
    {
    }

    public void Add (String pAliasName, String pActualColumnName)
    {
      // Stored reversed, so the dictionary is keyed by the actual column name and holds the alias;
      // lookups must use the column name.
      base.Add (pActualColumnName, pAliasName);
    }

  }
}
