using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.DynamicData.Providers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace GarlaNia.DataSources.DataContext
{
	/// <summary>
	/// A DataContext that exposes POCO data as data tables. When used along 
	/// with DynamicData, things like GridView, DetailsView, etc. will use
	/// the POCO data as columns with validation.
	/// </summary>
	/// <remarks>
	/// <para>Assign an instance of this to EntityDAO. The EntityDAO doesn't know
	/// that its not a real DataContext.</para>
	/// <para>Register your POCO types by:</para>
	/// <list type="bullet">
	/// <item>
	/// <description>Passing them in the constructor</description>
	/// </item>
	/// <item>
	/// <description>Call AddPOCOType</description>
	/// </item>
	/// <item>
	/// <description>Or let the data context register all POCO types that implement
	/// IAutoRegisterWithPOCODataContext.</description>
	/// </item>
	/// </list>
	/// <para>See <see href="ASPNETEDF_POCO.htm">Working with POCOs</see> for more information.</para>
	/// </remarks>
	/// <seealso href="ASPNETEDF_POCO.htm">POCO Entity Data Source Controls</seealso>
	/// <seealso href="GarlaNia_DataSources_DynamicData_Providers_POCOModelProvider_Methods.htm">POCOModelProvider: Do not use POCOModelProvider when working with the POCODataContext</seealso>

	public class POCODataContext : IDataContext
	{
		private POCOModelProvider fModelProvider;
		private List<Type> fPOCOTypes = new List<Type>();

		/// <summary>
		/// Initialize the POCO Data Context
		/// </summary>
		public POCODataContext() { }

		/// <summary>
		/// Contruct the instance with the POCO classes to be used.
		/// </summary>
		/// <param name="pPOCOTypes"></param>
		public POCODataContext(params Type[] pPOCOTypes)
		{
			// Types passed here are not checked for the marker interface or for duplicates.
			fPOCOTypes.AddRange(pPOCOTypes);
		}

		/// <summary>
		/// Construct the instance and register all classes in the specific
		/// assembly that implement IAutoRegisterWithPOCODataContext.
		/// </summary>
		/// <param name="pAssembly"></param>
		public POCODataContext(Assembly pAssembly)
		{
			AutoRegisterPOCOTypes(pAssembly);
		}

		/// <summary>
		/// Construct the instance with POCO classes and
		/// register all classes in the specific
		/// assembly that implement IAutoRegisterWithPOCODataContext.
		/// </summary>
		/// <param name="pAssembly"></param>
		/// <param name="pPOCOTypes"></param>
		public POCODataContext(Assembly pAssembly, params Type[] pPOCOTypes)
		{
			fPOCOTypes.AddRange(pPOCOTypes);
			// Explicit types come first, and a type that is both listed and auto-registered
			// appears twice.
			AutoRegisterPOCOTypes(pAssembly);
		}

		/// <summary>
		/// Use this to register each POCO type yourself. Pass it the POCO type.
		/// </summary>
		/// <param name="pPOCOType"></param>
		public void AddPOCOType(Type pPOCOType)
		{
			// Duplicates are not filtered, so a type added twice is listed twice in OwnedTypes.
			fPOCOTypes.Add(pPOCOType);
		}

		/// <summary>
		/// The POCO types.
		/// </summary>
		public IEnumerable<Type> OwnedTypes
		{
			get
			{
				// The live list is returned, so later AddPOCOType calls show up through this
				// enumeration.
				return fPOCOTypes;
			}
		}

		/// <summary>
		/// Internal. DynamicData interacts with this.
		/// </summary>
		public POCOModelProvider ModelProvider
		{
			get
			{
				return fModelProvider;
			}
			internal set
			{
				fModelProvider = value;
			}
		}

		/// <summary>
		/// Find all POCO classes in the specified assembly and register them.
		/// Locates all entity types that implement IAutoRegisterWithPOCODataContext.
		/// </summary>
		/// <param name="pAssembly"></param>
		public void AutoRegisterPOCOTypes(Assembly pAssembly) {
			// GetTypes throws ReflectionTypeLoadException when any type in the assembly cannot be
			// loaded, and then nothing is registered.
			Type[] lTypes = pAssembly.GetTypes();
			foreach (Type lType in lTypes) {
				// Only concrete, public, non-enum types that carry the marker interface are kept.
				// Nested public types count as public here, since IsNotPublic is false for them.
				if (lType.IsEnum || lType.IsInterface || lType.IsAbstract || lType.IsNotPublic || typeof(IAutoRegisterWithPOCODataContext).IsAssignableFrom(lType) == false)
					continue;
				AddPOCOType(lType);
			}
		}

	}
}
