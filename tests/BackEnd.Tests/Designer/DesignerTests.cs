/*
 * Tests drive the data sources' designer the way the IDE would, with the test class serving as
 * IServiceProvider and ITypeDiscoveryService so the designer sees a fixed list of six project
 * types. RunWizard opens ConfigurePEDSForm through EntityDAODataSourceDesigner.ShowDialog, runs a
 * test's steps from the form's Shown event, closes the form if the steps left it open, and
 * rethrows their failure once the dialog has returned. The wizard tests then check the order of
 * panels and what Finish or Cancel leaves on the EntityDAODataSource. The other tests reach the
 * parameters editor and the type-name converter through TypeDescriptor, reading non-public members
 * by reflection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Web.DynamicData;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using GarlaNia.DataSources;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Designer;
using GarlaNia.DataSources.EntityDAO;
using Xunit;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using ListBox = System.Windows.Forms.ListBox;
using TextBox = System.Windows.Forms.TextBox;

namespace BackEnd.Tests.Designer
{
  /// <summary>
  /// The EntityDAOType attribute ties this entity to DesignerHorseDAO; the first test expects it to
  /// be the only entry of the wizard's types list, and the POCO test expects it left out.
  /// </summary>
  [EntityDAOType(typeof(DesignerHorseDAO))]
  public class DesignerHorse
  {
    public int HorseId { get; set; }
  }

  /// <summary>
  /// Declares no methods of its own, so the Select and SelectOne overloads the wizard lists come
  /// from ADOEntityDAO.
  /// </summary>
  public class DesignerHorseDAO : ADOEntityDAO<DesignerHorse>
  {
    public DesignerHorseDAO(object pDataContext) : base(pDataContext) { }
  }

  /// <summary>
  /// Offered in ContextComboBox; the POCO test expects data contexts dropped from the POCOTypeName
  /// list.
  /// </summary>
  public class DesignerZooContext : BaseDAOStyleDataContext { }

  public class DesignerHorseSearch { }

  /// <summary>
  /// The expected POCOTypeName list puts this class before DesignerHorseSearch, the reverse of
  /// their order in cProjectTypes, so the converter does not keep the discovery order.
  /// </summary>
  public class DesignerFeeding : IAutoRegisterWithPOCODataContext { }

  /// <summary>
  /// The designer's jobs as Visual Studio drives them: the wizard that Configure opens, the
  /// parameters editor and the type-name converter that the library's attributes name. The wizard
  /// tests open windows, so they need an X display (test.sh starts Xvfb).
  /// </summary>
  public class DesignerTests : IServiceProvider, ITypeDiscoveryService
  {
    // The project's types, as the IDE's ITypeDiscoveryService lists them.
    private static readonly Type[] cProjectTypes = {
      typeof(DesignerHorse), typeof(DesignerHorseDAO), typeof(DesignerZooContext), typeof(DesignerHorseSearch),
      typeof(DesignerFeeding), typeof(EntityDAODataSource) };

    /// <summary>
    /// Any service but type discovery gets null, so the designer works with no other IDE service.
    /// </summary>
    public object GetService(Type pServiceType) { return pServiceType == typeof(ITypeDiscoveryService) ? this : null; }
    /// <summary>
    /// Ignores the base type and the exclude flag: every caller gets all six types and must filter
    /// them itself.
    /// </summary>
    public ICollection GetTypes(Type pBaseType, bool pExcludeGlobalTypes) { return cProjectTypes; }

    /// <summary>
    /// Opens the wizard the way Configure's callback does and lets pUser work it once it shows.
    /// </summary>
    private DialogResult RunWizard(EntityDAODataSource pSource, bool pForSelectParameters, Action<ConfigurePEDSForm> pUser)
    {
      // ForSelectParameters is set before the form shows; the second test shows that true makes it
      // open on the select parameters panel.
      ConfigurePEDSForm lWizard = new ConfigurePEDSForm(pSource, this) { ForSelectParameters = pForSelectParameters };
      Exception lError = null;
      // An assertion failing inside this handler would surface in the form's message loop, so it
      // is caught here and rethrown after ShowDialog; finally closes the form if the steps did
      // not, so ShowDialog cannot keep the test waiting.
      lWizard.Shown += delegate {
        try { pUser(lWizard); }
        catch (Exception e) { lError = e; }
        finally { if (lWizard.Visible) lWizard.Close(); }
      };
      DialogResult lResult = EntityDAODataSourceDesigner.ShowDialog(this, lWizard);
      if (lError != null) throw new Exception("In the wizard: " + lError.Message, lError);
      return lResult;
    }

    private static T Find<T>(Control pForm, string pName) where T : Control
    {
      // Searches nested controls by name; Single throws when the name matches no control or
      // several.
      return (T)pForm.Controls.Find(pName, true).Single();
    }

    [Fact]
    public void WizardGoesThroughItsFourPanelsAndFinishWritesTheChoicesBack()
    {
      EntityDAODataSource lSource = new EntityDAODataSource();
      string lPanels = "";
      DialogResult lResult = RunWizard(lSource, false, w => {
        // Each step appends the current panel's ID, giving the trail checked against
        // GetType,Query,SelectParm,EnableModes at the end.
        lPanels += w.fCurrentPanel.PanelID;
        ListBox lTypes = Find<ListBox>(w, "TypesListBox");
        Assert.Equal(new[] { typeof(DesignerHorse).FullName }, lTypes.Items.Cast<string>());
        lTypes.SelectedIndex = 0;
        Find<ComboBox>(w, "ContextComboBox").SelectedItem = typeof(DesignerZooContext).FullName;
        Find<Button>(w, "NextBtn").PerformClick();
        lPanels += "," + w.fCurrentPanel.PanelID;
        ListBox lMethods = Find<ListBox>(w, "MethodsListBox");
        // Overloads are listed as text, Name(parameter [type: T], ...), so the item is chosen by
        // that exact string.
        lMethods.SelectedItem = "SelectOne(PrimaryKeyValue [type: Int32], SelectArgs)";
        Find<Button>(w, "NextBtn").PerformClick();
        lPanels += "," + w.fCurrentPanel.PanelID;
        // Defines PrimaryKeyValue as read from the query string field "horse".
        Find<ComboBox>(w, "NameComboBox").SelectedItem = "PrimaryKeyValue";
        Find<ComboBox>(w, "SourceComboBox").SelectedItem = "QueryString";
        Find<TextBox>(w, "ValueTextBox").Text = "horse";
        Find<Button>(w, "NextBtn").PerformClick();
        lPanels += "," + w.fCurrentPanel.PanelID;
        // Only Insert is checked, so the final assert expects True False False for insert, update
        // and delete.
        Find<CheckBox>(w, "InsertCheckBox").Checked = true;
        Find<Button>(w, "FinishBtn").PerformClick();
      });
      Assert.Equal(DialogResult.OK, lResult);
      Assert.Equal("GetType,Query,SelectParm,EnableModes", lPanels);
      Assert.Equal(typeof(DesignerHorse).FullName, lSource.EntityTypeName);
      Assert.Equal(typeof(DesignerZooContext).FullName, lSource.DataContextTypeName);
      Assert.Equal("SelectOne", lSource.SelectMethod);
      // The saved QueryStringParameter takes Int32 from the method's signature, and the SelectArgs
      // placeholder follows it in the method's second position.
      QueryStringParameter lParameter = Assert.IsType<QueryStringParameter>(lSource.SelectParameters[0]);
      Assert.Equal("PrimaryKeyValue|horse|Int32", lParameter.Name + "|" + lParameter.QueryStringField + "|" + lParameter.Type);
      Assert.IsType<SelectArgsPlaceHolderParameter>(lSource.SelectParameters[1]);
      Assert.Equal("True False False", lSource.EnableInsert + " " + lSource.EnableUpdate + " " + lSource.EnableDelete);
    }

    /// <summary>
    /// Reopened for its select parameters, the wizard matches the saved overload, skips to the
    /// parameters with their values, refuses Finish while a query string field is missing, and
    /// Cancel leaves the data source as it was.
    /// </summary>
    [Fact]
    public void SelectParametersModeOpensOnTheSavedParametersAndCancelKeepsThem()
    {
      // The data source is set up as a previous Finish would have saved it.
      EntityDAODataSource lSource = new EntityDAODataSource { EntityTypeName = typeof(DesignerHorse).FullName, SelectMethod = "SelectOne" };
      lSource.SelectParameters.Add(new QueryStringParameter("PrimaryKeyValue", TypeCode.Int32, "horse"));
      lSource.SelectParameters.Add(new SelectArgsPlaceHolderParameter());
      DialogResult lResult = RunWizard(lSource, true, w => {
        Assert.Equal(ConfigurePEDSForm.cSelectParamPanelID, w.fCurrentPanel.PanelID);
        Assert.Equal("SelectOne(PrimaryKeyValue [type: Int32], SelectArgs)", (string)Find<ListBox>(w, "MethodsListBox").SelectedItem);
        TextBox lValue = Find<TextBox>(w, "ValueTextBox");
        Assert.Equal("horse", lValue.Text);
        // An empty query string field must make Finish refuse, leaving the form visible.
        lValue.Text = "";
        Find<Button>(w, "FinishBtn").PerformClick();
        Assert.True(w.Visible);
        Find<Button>(w, "CancelBtn").PerformClick();
      });
      Assert.Equal(DialogResult.Cancel, lResult);
      // After Cancel the parameter still reads "horse", so the edit made in the wizard was not
      // written back.
      Assert.Equal("horse", ((QueryStringParameter)lSource.SelectParameters[0]).QueryStringField);
    }

    /// <summary>
    /// A select method whose only parameter is SelectArgs has nothing to define, so Next goes
    /// straight to the modes and Finish leaves just the placeholder.
    /// </summary>
    [Fact]
    public void SelectArgsOnlyMethodSkipsTheParametersPanel()
    {
      EntityDAODataSource lSource = new EntityDAODataSource { EntityTypeName = typeof(DesignerHorse).FullName, SelectMethod = "SelectOne" };
      // A leftover parameter that the chosen Select(SelectArgs) overload does not take; Finish
      // must drop it.
      lSource.SelectParameters.Add(new Parameter("Value", TypeCode.Int32, "3"));
      lSource.SelectParameters.Add(new SelectArgsPlaceHolderParameter());
      RunWizard(lSource, false, w => {
        // Leaves the type panel for the methods panel.
        Find<Button>(w, "NextBtn").PerformClick();
        Find<ListBox>(w, "MethodsListBox").SelectedItem = "Select(SelectArgs)";
        Find<Button>(w, "NextBtn").PerformClick();
        Assert.Equal(ConfigurePEDSForm.cEnableModesPanelID, w.fCurrentPanel.PanelID);
        Find<Button>(w, "FinishBtn").PerformClick();
      });
      Assert.Equal("Select", lSource.SelectMethod);
      Assert.IsType<SelectArgsPlaceHolderParameter>(lSource.SelectParameters.Cast<Parameter>().Single());
    }

    /// <summary>
    /// A saved select method that the DAO no longer has selects nothing: Finish is refused until
    /// one is picked from the list.
    /// </summary>
    [Fact]
    public void AStaleSelectMethodMustBePickedAgain()
    {
      // No overload of the DAO is named Gone, so the methods list starts with nothing selected.
      EntityDAODataSource lSource = new EntityDAODataSource { EntityTypeName = typeof(DesignerHorse).FullName, SelectMethod = "Gone" };
      RunWizard(lSource, false, w => {
        Find<Button>(w, "NextBtn").PerformClick();
        // Finish is expected to be refused here, which the next line checks by the form still
        // showing.
        Find<Button>(w, "FinishBtn").PerformClick();
        Assert.True(w.Visible);
        Find<ListBox>(w, "MethodsListBox").SelectedItem = "Select(SelectArgs)";
        Find<Button>(w, "FinishBtn").PerformClick();
      });
      Assert.Equal("Select", lSource.SelectMethod);
    }

    /// <summary>
    /// The editor named by SelectParameters' EditorAttribute offers the parameter classes that
    /// SmartParameterData knows, plain Parameter first, and lists each as Name=Source("Value").
    /// </summary>
    [Fact]
    public void ParametersEditorOffersTheParameterClassesAndShowsTheirSources()
    {
      // TypeDescriptor reads SelectParameters' EditorAttribute, so this checks the attribute as
      // well as the editor.
      UITypeEditor lEditor = (UITypeEditor)TypeDescriptor.GetProperties(typeof(EntityDAODataSource))["SelectParameters"].GetEditor(typeof(UITypeEditor));
      Assert.IsType<ParametersCollectionEditor>(lEditor);
      BindingFlags lFlags = BindingFlags.Instance | BindingFlags.NonPublic;
      // NewItemTypes is non-public on CollectionEditor and is read by reflection; the assert fixes
      // both the classes and their order.
      Type[] lTypes = (Type[])typeof(CollectionEditor).GetProperty("NewItemTypes", lFlags).GetValue(lEditor);
      Assert.Equal(new[] { typeof(Parameter), typeof(ControlParameter), typeof(DynamicControlParameter), typeof(QueryStringParameter),
        typeof(DynamicQueryStringParameter), typeof(CookieParameter), typeof(FormParameter), typeof(ProfileParameter),
        typeof(SessionParameter), typeof(SelectArgsPlaceHolderParameter) }, lTypes);
      // GetDisplayText is non-public; the cases show an unset name printed as [Name unassigned]
      // and an unset source as [unassigned].
      MethodInfo lDisplay = typeof(ParametersCollectionEditor).GetMethod("GetDisplayText", lFlags);
      Assert.Equal("QueryStringParameter: Id=QueryString(\"horse\")", (string)lDisplay.Invoke(lEditor, new object[] { new QueryStringParameter("Id", "horse") }));
      Assert.Equal("CookieParameter: [Name unassigned]=Cookie([unassigned])", (string)lDisplay.Invoke(lEditor, new object[] { new CookieParameter() }));
      Assert.Equal("SelectArgsPlaceHolderParameter: [Name unassigned]=SelectArgs()", (string)lDisplay.Invoke(lEditor, new object[] { new SelectArgsPlaceHolderParameter() }));
    }

    /// <summary>
    /// The data sources' Designer attributes name the designer's classes. POCODataSource's
    /// POCOTypeName list keeps the project's plain classes and drops entities, EntityDAOs,
    /// controls and data contexts.
    /// </summary>
    [Fact]
    public void POCOTypeNameListHoldsOnlyThePlainClasses()
    {
      // Type.GetType yields null when the designer type name cannot be resolved, so each assert
      // also checks that the name resolves.
      Func<Type, Type> lDesignerOf = t => Type.GetType(((DesignerAttribute)TypeDescriptor.GetAttributes(t)[typeof(DesignerAttribute)]).DesignerTypeName);
      Assert.Equal(typeof(EntityDAODataSourceDesigner), lDesignerOf(typeof(EntityDAODataSource)));
      Assert.Equal(typeof(POCODataSourceDesigner), lDesignerOf(typeof(POCODataSource)));
      PropertyDescriptor lProperty = TypeDescriptor.GetProperties(typeof(POCODataSource))["POCOTypeName"];
      Assert.IsType<POCOTypeNameTypeConverter>(lProperty.Converter);
      // The converter asks this context for ITypeDiscoveryService, which it passes on to the test
      // class.
      ITypeDescriptorContext lContext = new DesignerContext(this);
      Assert.Equal(new[] { typeof(DesignerFeeding).FullName, typeof(DesignerHorseSearch).FullName },
        lProperty.Converter.GetStandardValues(lContext).Cast<string>());
    }

    /// <summary>
    /// Only GetService does work; the component members return null, and OnComponentChanging
    /// returns true, allowing the change.
    /// </summary>
    private class DesignerContext : ITypeDescriptorContext
    {
      private readonly IServiceProvider fServices;
      public DesignerContext(IServiceProvider pServices) { fServices = pServices; }
      public object GetService(Type pServiceType) { return fServices.GetService(pServiceType); }
      public IContainer Container { get { return null; } }
      public object Instance { get { return null; } }
      public PropertyDescriptor PropertyDescriptor { get { return null; } }
      public bool OnComponentChanging() { return true; }
      public void OnComponentChanged() { }
    }
  }
}
