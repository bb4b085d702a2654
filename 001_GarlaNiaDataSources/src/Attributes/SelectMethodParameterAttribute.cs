using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace GarlaNia.DataSources.Attributes {
   /// <summary>
   /// Put this on a select method to document one of its parameters and supply alias names for it.
   /// </summary>
   [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
   public class SelectMethodParameterAttribute : Attribute {
      /// <summary>
      /// These pieces anchor an alias between pipes or at either end of the list, so that in
      /// "Id|UserId" the name "Id" matches only the whole token.
      /// </summary>
      public const string cPipeDelimitedLeft = "(^|[\\|])(";
      public const string cPipeDelimitedRight = ")($|[\\|])";

      public SelectMethodParameterAttribute() {
      }
      public SelectMethodParameterAttribute(string pActualName, string pAliasNames) {
         this.ActualName = pActualName;
         this.AliasNames = pAliasNames;
      }
      public SelectMethodParameterAttribute(string pActualName, string pAliasNames, string pDescription) {
         this.ActualName = pActualName;
         this.AliasNames = pAliasNames;
         this.Description = pDescription;
      }

      [Description("The actual parameter name being documented. This must match a parameter name found on the method or an exception is raised. This property is required. It is case sensitive")]
      public string ActualName { get; set; }

      [Description("A pipe delimited list of alias names for the parameter name.")]
      public string AliasNames { get; set; }

      public string Description { get; set; }

      /// <summary>
      /// Returns the first alias name. When there are no alias names, returns ActualName.
      /// </summary>
      public string FirstAliasName() {
         // With no aliases the actual name is used, so a caller always gets a usable name.
         if (string.IsNullOrEmpty(AliasNames)) return ActualName;
         int vPos = AliasNames.IndexOf("|");
         // A single alias with no pipe is returned whole.
         if (vPos == -1) return AliasNames;
         return AliasNames.Substring(0, vPos);
      }

      /// <summary>
      /// Case insensitive search of AliasNames for pSourceAliasName.
      /// </summary>
      public bool ContainsAliasName(string pSourceAliasName) {
         if (string.IsNullOrEmpty(AliasNames)) return false;
         // The name is escaped so that regex characters in it are matched literally.
         string vPattern = cPipeDelimitedLeft + Regex.Escape(pSourceAliasName) + cPipeDelimitedRight;
         return Regex.IsMatch(AliasNames, vPattern, RegexOptions.IgnoreCase);
      }

      /// <summary>
      /// Returns true when pSourceName matches ActualName or one of the alias names.
      /// </summary>
      public bool ContainsName(string pSourceName) {
         // The actual name is matched case-sensitively, while aliases are matched without regard
         // to case.
         if (pSourceName.Equals(ActualName, StringComparison.InvariantCulture)) return true;
         return ContainsAliasName(pSourceName);
      }

      /// <summary>
      /// Returns the attribute whose ActualName matches pActualName or null.
      /// </summary>
      public static SelectMethodParameterAttribute FindInList(string pActualName, object[] pAttributes) {
         // Every element must be a SelectMethodParameterAttribute, or the foreach cast throws.
         foreach (SelectMethodParameterAttribute vAttribute in pAttributes) {
            if (vAttribute.ActualName.Equals(pActualName, StringComparison.InvariantCulture))
               return vAttribute;
         }
         return null;
      }

      /// <summary>
      /// Returns the first alias name of the attribute whose ActualName matches pActualName.
      /// When no attribute matches, returns pActualName.
      /// </summary>
      public static string GetBestFitName(string pActualName, object[] pAttributes) {
         foreach (SelectMethodParameterAttribute vAttribute in pAttributes) {
            if (vAttribute.ActualName.Equals(pActualName, StringComparison.InvariantCulture))
               return vAttribute.FirstAliasName();
         }
         return pActualName;
      }
   }
}
