using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.EntityDAO
  {
  /// <summary>
  /// Maintains the list of tokens that are mapped to property names and their values from an entity.
  /// </summary>
  public class MapTokensToValues : Dictionary<String, DictionaryEntry>
    {

    /// <summary>
    /// Adds an item to the collection.
    /// </summary>
    /// <param name="pTokenName">A Token name. With or without curly braces.</param>
    /// <param name="pPropertyNameInEntity">The name of the property on the Entity class that this token is mapped to.</param>
    /// <param name="pPropertyValue">The value of that property.</param>
    public void Add (string pTokenName, string pPropertyNameInEntity, object pPropertyValue)
      {
      // The braces are trimmed, so "{Id}" and "Id" are the same key. Adding either form twice
      // throws as a duplicate key.
      pTokenName = pTokenName.Trim (new char[] { '{', '}' });
      Add (pTokenName, new DictionaryEntry (pPropertyNameInEntity, pPropertyValue));
      }

    /// <summary>
    /// Lookup a token name to determine its property name and value.
    /// </summary>
    public bool TryGetValues (string pTokenName, out string pPropertyNameInEntity, out object pPropertyValue)
      {
      // Trimming the same way lets a lookup with or without braces match an entry added either
      // way.
      pTokenName = pTokenName.Trim (new char[] { '{', '}' });
      DictionaryEntry lEntry;
      if (TryGetValue (pTokenName, out lEntry ))
        {
        pPropertyNameInEntity = lEntry.Key.ToString ();
        pPropertyValue = lEntry.Value;
        return true;
        }
      else
        {
        // On a miss the property name is empty, not null, and the value is null.
        pPropertyNameInEntity = string.Empty;
        pPropertyValue = null;
        return false;
        }
      }

    }

  }
