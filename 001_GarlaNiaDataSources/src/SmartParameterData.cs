/*
 * Turns an ASP.NET data source Parameter into a flat record of name, value source, value and
 * default value, and builds a Parameter back from that record. ApplyParameter reads a parameter's
 * concrete class into SourceForValue and copies that class's own field (control id, cookie name,
 * query string field and so on) into Value. GetParameter goes the other way: it picks the
 * Parameter class from SourceForValue and writes Value into the matching field.
 * CreateParameterInternal lets GetParameter reuse the caller's parameter when its class already
 * matches. GetValuePropertyName names the property that receives Value for each source, so the
 * three must stay in step.
 */
using System;
using System.Web.DynamicData;
using System.Web.UI.WebControls;
using System.ComponentModel;

using System.Drawing.Design;
using System.Drawing;

namespace GarlaNia.DataSources
{
	public class SmartParameterData
	{
      private SourceForParameterValue fSourceForValue;

      /// <summary>
      /// Leaves SourceForValue at the enum's default, with Value and DefaultValue null until set.
      /// </summary>
      public SmartParameterData( string pName ) { Name = pName; }
      /// <summary>
      /// ApplyParameter runs after Name is taken, so for a SelectArgsPlaceHolderParameter the name
      /// ends up as "SelectArgs".
      /// </summary>
      public SmartParameterData( Parameter pParameter )
      {
         Name = pParameter.Name;
         ApplyParameter( pParameter );
      }
      public SmartParameterData( string pName, SourceForParameterValue pSourceForValue ) 
      {
         SourceForValue = pSourceForValue;
         Name = pName; 
      }

      public string Name { get; private set; }

      public SourceForParameterValue SourceForValue
      {
         get { return fSourceForValue; }
         set { fSourceForValue = value; }
      }

      /// <summary>
      /// Text form of SourceForValue: the getter gives the enum member name, and the setter uses
      /// Enum.Parse, which is case-sensitive here. It throws ArgumentException for a name that is
      /// not a member and ArgumentNullException for null, and it also accepts a numeric string.
      /// </summary>
      public string SourceForValueAsString
      {
         get {
            return SourceForValue.ToString();
         }
         set {
            SourceForValue = (SourceForParameterValue) Enum.Parse( typeof(SourceForParameterValue), value );
         }
      }

      /// <summary>
      /// Holds the source-specific key, for example the control id for Control or the session key
      /// for Session, and for Direct the literal value itself.
      /// </summary>
      public string Value { get; set; }
      public string DefaultValue { get; set; }

      /// <summary>
      /// The first matching type check decides the source, so order matters wherever one listed
      /// class derives from another. Any Parameter subclass not listed falls to the last branch and
      /// is treated as Direct. DefaultValue is copied before any branch runs.
      /// </summary>
      public void ApplyParameter( Parameter pParameter )
      {
         DefaultValue = pParameter.DefaultValue;
         if (pParameter is ControlParameter)
         {
            // Value is overwritten only when the field is non-empty, so an earlier Value survives
            // a parameter whose field is blank; the same holds in the branches below.
            if (!string.IsNullOrEmpty( ((ControlParameter)pParameter).ControlID ))
               Value = ((ControlParameter)pParameter).ControlID; 
            SourceForValue = SourceForParameterValue.Control;
         }
         else if (pParameter is DynamicControlParameter)
         {
            if (!string.IsNullOrEmpty( ((DynamicControlParameter)pParameter).ControlId ))
               Value = ((DynamicControlParameter)pParameter).ControlId;
            SourceForValue = SourceForParameterValue.SpecialControl; 
         }      
         else if (pParameter is QueryStringParameter)
         {
            if (!string.IsNullOrEmpty( ((QueryStringParameter)pParameter).QueryStringField ))
               Value = ((QueryStringParameter)pParameter).QueryStringField;
            SourceForValue = SourceForParameterValue.QueryString; 
         }     
         else if (pParameter is DynamicQueryStringParameter)
         {
            // No field is read here, so Value keeps whatever it held; GetParameter likewise writes
            // nothing but DefaultValue for UrlRouting.
            SourceForValue = SourceForParameterValue.UrlRouting;
         }
         else if (pParameter is CookieParameter)
         {
            if (!string.IsNullOrEmpty( ((CookieParameter)pParameter).CookieName ))
               Value = ((CookieParameter)pParameter).CookieName;
            SourceForValue = SourceForParameterValue.Cookie;
         }
         else if (pParameter is FormParameter)
         {
            if (!string.IsNullOrEmpty( ((FormParameter)pParameter).FormField ))
               Value = ((FormParameter)pParameter).FormField;
            SourceForValue = SourceForParameterValue.FormField;
         }
         else if (pParameter is ProfileParameter)
         {
            if (!string.IsNullOrEmpty( ((ProfileParameter)pParameter).PropertyName ))
               Value = ((ProfileParameter)pParameter).PropertyName;
            SourceForValue = SourceForParameterValue.Profile;
         }
         else if (pParameter is SessionParameter)
         {
            if (!string.IsNullOrEmpty( ((SessionParameter)pParameter).SessionField ))
               Value = ((SessionParameter)pParameter).SessionField;
            SourceForValue = SourceForParameterValue.Session;
         }
         else if (pParameter is SelectArgsPlaceHolderParameter)
         {
             // The placeholder is identified by the fixed name "SelectArgs" and carries no value.
             Name = "SelectArgs";
             Value = "";  // clear it
            SourceForValue = SourceForParameterValue.SelectArgs;
         }
         else if (pParameter is Parameter)
		 {
            // For a plain Parameter the default value is itself the value, so Value and
            // DefaultValue end up equal when it is set.
            if (!string.IsNullOrEmpty( pParameter.DefaultValue ))
               Value = pParameter.DefaultValue;
            SourceForValue = SourceForParameterValue.Direct;
        } else
			   throw new ArgumentException( "Unknown Parameter class" );

      }

      /// <summary>
      /// Builds or updates a parameter for the current SourceForValue; pExistingParameter may be
      /// null. Every branch except Direct falls through to the end, where DefaultValue is written.
      /// </summary>
      public Parameter  GetParameter( Parameter pExistingParameter )
      {
         Parameter lParameter = null;
         switch (SourceForValue) 
         {
            case SourceForParameterValue.Control :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(ControlParameter) );
               ((ControlParameter)lParameter).ControlID = Value;
               break;
            case SourceForParameterValue.Cookie :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(CookieParameter) );
               ((CookieParameter)lParameter).CookieName = Value;
               break;
            case SourceForParameterValue.SpecialControl :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(DynamicControlParameter) );
               ((DynamicControlParameter)lParameter).ControlId = Value;
               break;
            case SourceForParameterValue.FormField :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(FormParameter) );
               ((FormParameter)lParameter).FormField = Value;
               break;
            case SourceForParameterValue.Profile :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(ProfileParameter) );
               ((ProfileParameter)lParameter).PropertyName = Value;
               break;
            case SourceForParameterValue.QueryString :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(QueryStringParameter) );
               ((QueryStringParameter)lParameter).QueryStringField = Value;
               break;
            case SourceForParameterValue.Session :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(SessionParameter) );
               ((SessionParameter)lParameter).SessionField = Value;
               break;
            case SourceForParameterValue.UrlRouting :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(DynamicQueryStringParameter) );
               break;
            case SourceForParameterValue.Direct :
               lParameter = CreateParameterInternal( pExistingParameter, typeof(Parameter) );
               // Value wins over DefaultValue: with Value "5" and DefaultValue "1" the parameter
               // gets "5", and with Value empty it gets "1". The early return keeps the final
               // assignment from overwriting this.
               if (!string.IsNullOrEmpty( Value ))
                  lParameter.DefaultValue = Value; 
               else
                  lParameter.DefaultValue = DefaultValue; 
               return lParameter;
              
           case SourceForParameterValue.SelectArgs:
               // Built directly rather than through CreateParameterInternal, so no settings are
               // copied from pExistingParameter and Name is not assigned here.
               lParameter = new SelectArgsPlaceHolderParameter();
               break;
           case SourceForParameterValue.Unassigned:
               // No source yet: a plain parameter that carries only the DefaultValue.
               lParameter = CreateParameterInternal( pExistingParameter, typeof(Parameter) );
               break;
          }
         lParameter.DefaultValue = DefaultValue;
         return lParameter;
      }
      private Parameter CreateParameterInternal(Parameter pExistingParameter, Type pParameterToCreate )
      {
         // Reuse needs an exact type match, so a subclass of the wanted type is replaced by a new
         // instance. A reused parameter keeps its own Name and settings, and the caller then
         // changes it in place.
         if (pExistingParameter != null &&  
            pExistingParameter.GetType() == pParameterToCreate)
            return pExistingParameter;  // its the right class already
         
         // Activator.CreateInstance calls the requested type's public parameterless constructor.
         Parameter lParameter = (Parameter)Activator.CreateInstance(pParameterToCreate);
         if (pExistingParameter != null)
         {
            lParameter.DbType = pExistingParameter.DbType;
            lParameter.ConvertEmptyStringToNull = pExistingParameter.ConvertEmptyStringToNull;
            lParameter.Direction = pExistingParameter.Direction;
            // These settings carry over from the existing parameter; without one, the new one
            // gets this object's Name.
            lParameter.Name = pExistingParameter.Name;
            lParameter.Size = pExistingParameter.Size;
            lParameter.Type = pExistingParameter.Type;
         }
         else
            lParameter.Name = Name;
         return lParameter;
      }

      /// <summary>
      /// Returns the name of the property that receives Value on the class GetParameter builds,
      /// matching GetParameter case by case. Null means the source writes Value nowhere. Any enum
      /// value not listed reaches the exception.
      /// </summary>
      public virtual string GetValuePropertyName()
      {
         switch (SourceForValue )
         {
            case SourceForParameterValue.Control :
               return "ControlID";
            case SourceForParameterValue.Cookie :
               return "CookieName";
            case SourceForParameterValue.SpecialControl :
               return "ControlId";
            case SourceForParameterValue.FormField :
               return "FormField";
            case SourceForParameterValue.Profile :
               return "PropertyName";
            case SourceForParameterValue.QueryString :
               return "QueryStringField";
            case SourceForParameterValue.Session :
               return "SessionField";
            case SourceForParameterValue.UrlRouting :
               return null;
            case SourceForParameterValue.Direct :
               return "DefaultValue";
            case SourceForParameterValue.SelectArgs:
               return null; 
            case SourceForParameterValue.Unassigned:
               return null;

         }
         throw new NotImplementedException();
      }
	}
}
