using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace GarlaNia.DataSources.Designer
{
   /// <summary>
   /// A TypeConverter for string properties that hold a type name. In the Properties window it
   /// drops down the full names of the classes that the host's ITypeDiscoveryService finds in the
   /// project. Subclasses narrow that list by overriding SupportedType.
   /// </summary>
   public class BaseTypeNameTypeConverter : StringConverter
   {
      #region Standard Values
      public override bool GetStandardValuesSupported(ITypeDescriptorContext pContext)
      {
         return true;
      }

      /// <summary>
      /// The list is a help, not a limit: a type name that the host could not discover may still
      /// be typed in.
      /// </summary>
      public override bool GetStandardValuesExclusive(ITypeDescriptorContext pContext)
      {
         return false;
      }

      /// <summary>
      /// Asks the host for the project's types (global types excluded) and keeps the public,
      /// concrete, non-generic classes that SupportedType accepts, sorted by full name and each
      /// listed once. Without a context or an ITypeDiscoveryService the list is empty.
      /// </summary>
      public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext pContext)
      {
         List<string> oNames = new List<string>();
         ITypeDiscoveryService oDiscovery = pContext == null ? null :
            (ITypeDiscoveryService)pContext.GetService(typeof(ITypeDiscoveryService));
         if (oDiscovery != null)
         {
            foreach (Type oType in oDiscovery.GetTypes(typeof(object), true))
            {
               if (!oType.IsClass || !oType.IsPublic || oType.IsAbstract || oType.IsGenericTypeDefinition)
                  continue;
               if (SupportedType(oType) && !oNames.Contains(oType.FullName))
                  oNames.Add(oType.FullName);
            }
         }
         oNames.Sort(StringComparer.Ordinal);
         return new StandardValuesCollection(oNames);
      }
      #endregion

      #region SupportedType Method
      /// <summary>
      /// Decides whether a discovered type appears in the list. This base accepts every type.
      /// </summary>
      public virtual bool SupportedType(Type pTypeToEvaluate)
      {
         return true;
      }
      #endregion
   }
}
