using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

// Plays Visual Studio's part: the site and the services that the IDE gives a component's
// designer, its wizard, its collection editors and its type converters.
namespace ZooExample
{
   /// <summary>
   /// The site of a component on the design surface. Its services are the host's.
   /// </summary>
   internal class ExampleSite : ISite
   {
      private readonly IServiceProvider fServices;

      public ExampleSite(IComponent pComponent, string pName, IServiceProvider pServices)
      {
         Component = pComponent;
         Name = pName;
         fServices = pServices;
      }

      public IComponent Component { get; private set; }
      public IContainer Container { get { return null; } }
      public bool DesignMode { get { return true; } }
      public string Name { get; set; }

      public object GetService(Type pServiceType)
      {
         return fServices.GetService(pServiceType);
      }
   }

   /// <summary>
   /// Lists the types of the project being designed, here this program's own assembly, as the
   /// IDE lists those of the web project.
   /// </summary>
   internal class ProjectTypeDiscoveryService : ITypeDiscoveryService
   {
      private readonly Assembly fProject;

      public ProjectTypeDiscoveryService(Assembly pProject)
      {
         fProject = pProject;
      }

      public ICollection GetTypes(Type pBaseType, bool pExcludeGlobalTypes)
      {
         List<Type> oTypes = new List<Type>();
         foreach (Type oType in fProject.GetTypes())
            if (pBaseType == null || pBaseType.IsAssignableFrom(oType))
               oTypes.Add(oType);
         return oTypes;
      }
   }

   /// <summary>
   /// Shows dialogs over the host's window, as the IDE's IUIService does.
   /// </summary>
   internal class ExampleUIService : IUIService, IWindowsFormsEditorService
   {
      private readonly IWin32Window fOwner;

      public ExampleUIService(IWin32Window pOwner)
      {
         fOwner = pOwner;
      }

      public DialogResult ShowDialog(Form pForm)
      {
         return pForm.ShowDialog(fOwner);
      }

      public IDictionary Styles
      {
         get { return new Hashtable { { "DialogFont", Control.DefaultFont } }; }
      }

      public bool CanShowComponentEditor(object pComponent) { return false; }
      public IWin32Window GetDialogOwnerWindow() { return fOwner; }
      public void SetUIDirty() { }
      public bool ShowComponentEditor(object pComponent, IWin32Window pParent) { return false; }
      public void ShowError(string pMessage) { MessageBox.Show(fOwner, pMessage, "Error"); }
      public void ShowError(Exception pException) { ShowError(pException.Message); }
      public void ShowError(Exception pException, string pMessage) { ShowError(pMessage + " " + pException.Message); }
      public void ShowMessage(string pMessage) { MessageBox.Show(fOwner, pMessage); }
      public void ShowMessage(string pMessage, string pCaption) { MessageBox.Show(fOwner, pMessage, pCaption); }
      public DialogResult ShowMessage(string pMessage, string pCaption, MessageBoxButtons pButtons) { return MessageBox.Show(fOwner, pMessage, pCaption, pButtons); }
      public bool ShowToolWindow(Guid pToolWindow) { return false; }

      // The collection editor opens its form through IWindowsFormsEditorService.ShowDialog;
      // drop-down editors are not used here.
      public void CloseDropDown() { }
      public void DropDownControl(Control pControl) { throw new NotSupportedException(); }
   }

   /// <summary>
   /// What the Properties window hands an editor or converter: the component, the property and
   /// the component's services.
   /// </summary>
   internal class ExampleTypeDescriptorContext : ITypeDescriptorContext
   {
      public ExampleTypeDescriptorContext(object pInstance, PropertyDescriptor pProperty, IServiceProvider pServices)
      {
         Instance = pInstance;
         PropertyDescriptor = pProperty;
         fServices = pServices;
      }

      private readonly IServiceProvider fServices;

      public IContainer Container { get { return null; } }
      public object Instance { get; private set; }
      public PropertyDescriptor PropertyDescriptor { get; private set; }
      public bool OnComponentChanging() { return true; }
      public void OnComponentChanged() { }

      public object GetService(Type pServiceType)
      {
         return fServices.GetService(pServiceType);
      }
   }
}
