using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Text;
using Parameter = System.Web.UI.WebControls.Parameter;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GarlaNia.DataSources;
using GarlaNia.DataSources.Designer;

namespace ZooExample
{
   /// <summary>
   /// The designer's example. It does what Visual Studio does for an EntityDAODataSource on a
   /// page: sites the control with the IDE's services and opens the wizard the way
   /// EntityDAODataSourceDesigner.Configure's callback does. (Configure itself runs inside
   /// DataSourceDesigner.InvokeTransactedChange, which Mono's System.Design does not implement.)
   /// It then shows the data source's properties, the parameters editor and the POCOTypeName list.
   /// </summary>
   internal class MainForm : Form
   {
      private readonly EntityDAODataSource fDataSource = new EntityDAODataSource();
      private readonly ServiceContainer fServices = new ServiceContainer();
      private readonly TextBox fProperties = new TextBox();
      private readonly ComboBox fPOCOTypeNames = new ComboBox();

      public MainForm()
      {
         Text = "GarlaNia.DataSources.Designer example";
         ClientSize = new Size(640, 400);
         fServices.AddService(typeof(ITypeDiscoveryService), new ProjectTypeDiscoveryService(typeof(MainForm).Assembly));
         ExampleUIService oUI = new ExampleUIService(this);
         fServices.AddService(typeof(IUIService), oUI);
         fServices.AddService(typeof(IWindowsFormsEditorService), oUI);
         fDataSource.ID = "AnimalsDataSource";
         fDataSource.Site = new ExampleSite(fDataSource, fDataSource.ID, fServices);

         FlowLayoutPanel oButtons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
         oButtons.Controls.Add(MakeButton("&Configure Data Source...", delegate { Configure(); }));
         oButtons.Controls.Add(MakeButton("Edit &SelectParameters...", delegate { EditSelectParameters(); }));
         Label oPOCOLabel = new Label { Dock = DockStyle.Bottom, Height = 20, Text = "POCODataSource.POCOTypeName list (POCOTypeNameTypeConverter):" };
         fPOCOTypeNames.Dock = DockStyle.Bottom;
         fPOCOTypeNames.DropDownStyle = ComboBoxStyle.DropDownList;
         fProperties.Dock = DockStyle.Fill;
         fProperties.Multiline = true;
         fProperties.ReadOnly = true;
         // Docking goes from the last control added to the first, so the filling box comes first.
         Controls.Add(fProperties);
         Controls.Add(oPOCOLabel);
         Controls.Add(fPOCOTypeNames);
         Controls.Add(oButtons);
         FillPOCOTypeNames();
         ShowProperties("Before");
         // The IDE opens the wizard when the control is dropped on the page.
         Shown += delegate { Configure(); };
      }

      private Button MakeButton(string pText, EventHandler pClick)
      {
         Button oButton = new Button { Text = pText, AutoSize = true };
         oButton.Click += pClick;
         return oButton;
      }

      /// <summary>
      /// What EntityDAODataSourceDesigner.ConfigureDataSourceChangeCallback does between
      /// SuppressDataSourceEvents and ResumeDataSourceEvents.
      /// </summary>
      private void Configure()
      {
         IServiceProvider oSite = fDataSource.Site;
         ConfigurePEDSForm oWizard = new ConfigurePEDSForm(fDataSource, oSite);
         DialogResult oResult = EntityDAODataSourceDesigner.ShowDialog(oSite, oWizard);
         ShowProperties("Wizard " + oResult);
      }

      /// <summary>
      /// What the Properties window does when SelectParameters' "..." button is clicked. The
      /// editor is found through the property's EditorAttribute, as the IDE finds it.
      /// </summary>
      private void EditSelectParameters()
      {
         PropertyDescriptor oProperty = TypeDescriptor.GetProperties(fDataSource)["SelectParameters"];
         UITypeEditor oEditor = (UITypeEditor)oProperty.GetEditor(typeof(UITypeEditor));
         Console.WriteLine("SelectParameters editor: " + oEditor.GetType().FullName);
         oEditor.EditValue(new ExampleTypeDescriptorContext(fDataSource, oProperty, fDataSource.Site), fDataSource.Site, fDataSource.SelectParameters);
         ShowProperties("Parameters editor closed");
      }

      /// <summary>
      /// What the Properties window drops down for POCODataSource.POCOTypeName. The converter is
      /// found through the property's TypeConverterAttribute, as the IDE finds it.
      /// </summary>
      private void FillPOCOTypeNames()
      {
         PropertyDescriptor oProperty = TypeDescriptor.GetProperties(typeof(POCODataSource))["POCOTypeName"];
         TypeConverter oConverter = oProperty.Converter;
         fPOCOTypeNames.Items.Clear();
         foreach (string sName in oConverter.GetStandardValues(new ExampleTypeDescriptorContext(null, oProperty, fServices)))
            fPOCOTypeNames.Items.Add(sName);
         if (fPOCOTypeNames.Items.Count > 0)
            fPOCOTypeNames.SelectedIndex = 0;
         Console.WriteLine("POCOTypeName list (" + oConverter.GetType().Name + "): " + string.Join(", ", new System.Collections.ArrayList(fPOCOTypeNames.Items).ToArray()));
      }

      /// <summary>
      /// Shows the data source's properties and writes them to the console.
      /// </summary>
      private void ShowProperties(string pWhen)
      {
         StringBuilder oBuilder = new StringBuilder();
         oBuilder.AppendLine(pWhen + ": " + fDataSource.ID);
         oBuilder.AppendLine("  EntityTypeName = " + fDataSource.EntityTypeName);
         oBuilder.AppendLine("  DataContextTypeName = " + fDataSource.DataContextTypeName);
         oBuilder.AppendLine("  SelectMethod = " + fDataSource.SelectMethod);
         oBuilder.Append("  SelectParameters =");
         foreach (Parameter oParam in fDataSource.SelectParameters)
         {
            SmartParameterData oSmart = new SmartParameterData(oParam);
            oBuilder.Append(" " + oParam.GetType().Name + "(Name=" + oParam.Name + ", Type=" + oParam.Type +
               ", Source=" + oSmart.SourceForValueAsString + ", Value=" + oSmart.Value + ", DefaultValue=" + oParam.DefaultValue + ")");
         }
         oBuilder.AppendLine();
         oBuilder.AppendLine("  EnableInsert = " + fDataSource.EnableInsert + ", EnableUpdate = " + fDataSource.EnableUpdate + ", EnableDelete = " + fDataSource.EnableDelete);
         fProperties.Text = oBuilder.ToString().Replace("\n", Environment.NewLine);
         Console.Write(oBuilder.ToString());
      }
   }

   internal static class Program
   {
      [STAThread]
      private static void Main()
      {
         // The library's attributes name the designer assembly with its version and the maker's
         // PublicKeyToken, which this build cannot sign with. Mono loads the unsigned designer from
         // beside the program by its name anyway; .NET Framework would refuse it, so the host
         // answers for that name with the designer that is loaded.
         AppDomain.CurrentDomain.AssemblyResolve += delegate(object pSender, ResolveEventArgs pArgs)
         {
            Assembly oDesigner = typeof(ConfigurePEDSForm).Assembly;
            return new AssemblyName(pArgs.Name).Name == oDesigner.GetName().Name ? oDesigner : null;
         };
         Application.EnableVisualStyles();
         Application.Run(new MainForm());
      }
   }
}
