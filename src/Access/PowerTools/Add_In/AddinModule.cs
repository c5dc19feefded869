/*
 * Hosts the add-in inside Access through Add-in Express, building a legacy command bar and an
 * Access ribbon tab that each carry Backup, Restore and About buttons. Each pair of matching
 * buttons routes into one shared private method, which calls the matching Engine.CommandsProcessor
 * command and shows any exception as an error dialog. Setup is lazy: every click first runs
 * myAddInInitialize, which wraps the Access application in a communication bridge and publishes it
 * through Settings.Globals once. UninstallControls releases that bridge once before the base class
 * removes the controls.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using AddinExpress.MSO;

namespace Access.PowerTools.Add_In
{
  [ProgId("Access.PowerTools.Add-In.AddinModule")]
  [Guid("48803493-F009-4656-8E38-B066E4F4394B")]
  public class AddinModule : ADXAddinModule
  {
    private ADXCommandBar adxCommandBarPowerTools;
    private ADXCommandBarButton adxCommandBarButtonBackup;
    private ADXCommandBarButton adxCommandBarButtonRestore;
    private ADXCommandBarButton adxCommandBarButtonAbout;
    private ADXRibbonTab adxRibbonTabPowerTools;
    private ADXRibbonGroup adxRibbonGroup1;
    private ADXRibbonButton adxRibbonButtonBackUp;
    private ADXRibbonButton adxRibbonButtonRestore;
    private ADXRibbonButton adxRibbonButtonAbout;
    private IContainer components;

    public AddinModule()
    {
      InitializeComponent();
    }

    #region Add-in Express automatic code

    // Required by Add-in Express - do not modify
    // the methods within this region
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.adxCommandBarPowerTools = new AddinExpress.MSO.ADXCommandBar(this.components);
      this.adxCommandBarButtonBackup = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.adxCommandBarButtonRestore = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.adxCommandBarButtonAbout = new AddinExpress.MSO.ADXCommandBarButton(this.components);
      this.adxRibbonTabPowerTools = new AddinExpress.MSO.ADXRibbonTab(this.components);
      this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
      this.adxRibbonButtonBackUp = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.adxRibbonButtonRestore = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.adxRibbonButtonAbout = new AddinExpress.MSO.ADXRibbonButton(this.components);
      // 
      // adxCommandBarPowerTools
      // 
      this.adxCommandBarPowerTools.CommandBarName = "adxCommandBarPowerTools";
      this.adxCommandBarPowerTools.CommandBarTag = "5302a2b7-2706-4d72-b037-51eac19643fe";
      this.adxCommandBarPowerTools.Controls.Add(this.adxCommandBarButtonBackup);
      this.adxCommandBarPowerTools.Controls.Add(this.adxCommandBarButtonRestore);
      this.adxCommandBarPowerTools.Controls.Add(this.adxCommandBarButtonAbout);
      this.adxCommandBarPowerTools.UpdateCounter = 2;
      // 
      // adxCommandBarButtonBackup
      // 
      this.adxCommandBarButtonBackup.Caption = "&Backup";
      this.adxCommandBarButtonBackup.ControlTag = "195f758b-074f-4060-acc3-6c09552da39f";
      this.adxCommandBarButtonBackup.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxCommandBarButtonBackup.UpdateCounter = 4;
      this.adxCommandBarButtonBackup.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonBackup_Click);
      // 
      // adxCommandBarButtonRestore
      // 
      this.adxCommandBarButtonRestore.Caption = "&Restore";
      this.adxCommandBarButtonRestore.ControlTag = "3fff7bed-a127-42a0-a736-8d056cfd6f5c";
      this.adxCommandBarButtonRestore.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxCommandBarButtonRestore.UpdateCounter = 3;
      this.adxCommandBarButtonRestore.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonRestore_Click);
      // 
      // adxCommandBarButtonAbout
      // 
      this.adxCommandBarButtonAbout.Caption = "&About";
      this.adxCommandBarButtonAbout.ControlTag = "000af01c-7874-4590-b4ea-1d20647a7726";
      this.adxCommandBarButtonAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxCommandBarButtonAbout.UpdateCounter = 3;
      this.adxCommandBarButtonAbout.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonAbout_Click);
      // 
      // adxRibbonTabPowerTools
      // 
      this.adxRibbonTabPowerTools.Caption = "PowerTools";
      this.adxRibbonTabPowerTools.Controls.Add(this.adxRibbonGroup1);
      this.adxRibbonTabPowerTools.Id = "adxRibbonTab_614f22b1148f4c918a10b902e0a2e399";
      this.adxRibbonTabPowerTools.Ribbons = AddinExpress.MSO.ADXRibbons.adxRbAccess;
      // 
      // adxRibbonGroup1
      // 
      this.adxRibbonGroup1.Caption = "Main";
      this.adxRibbonGroup1.Controls.Add(this.adxRibbonButtonBackUp);
      this.adxRibbonGroup1.Controls.Add(this.adxRibbonButtonRestore);
      this.adxRibbonGroup1.Controls.Add(this.adxRibbonButtonAbout);
      this.adxRibbonGroup1.Id = "adxRibbonGroup_c997931390be40ada3775dbaed52d42d";
      this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.adxRbAccess;
      // 
      // adxRibbonButtonBackUp
      // 
      this.adxRibbonButtonBackUp.Caption = "&BackUp";
      this.adxRibbonButtonBackUp.Id = "adxRibbonButton_c96726bdfc46425aaefe5c76c7f57f3f";
      this.adxRibbonButtonBackUp.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxRibbonButtonBackUp.Ribbons = AddinExpress.MSO.ADXRibbons.adxRbAccess;
      this.adxRibbonButtonBackUp.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonBackUp_OnClick);
      // 
      // adxRibbonButtonRestore
      // 
      this.adxRibbonButtonRestore.Caption = "&Restore";
      this.adxRibbonButtonRestore.Id = "adxRibbonButton_d59626bb40714a12a18b1cb44c585614";
      this.adxRibbonButtonRestore.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxRibbonButtonRestore.Ribbons = AddinExpress.MSO.ADXRibbons.adxRbAccess;
      this.adxRibbonButtonRestore.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonRestore_OnClick);
      // 
      // adxRibbonButtonAbout
      // 
      this.adxRibbonButtonAbout.Caption = "&About";
      this.adxRibbonButtonAbout.Id = "adxRibbonButton_87896cc5ae8a4b99a8bbab85aa5d7177";
      this.adxRibbonButtonAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxRibbonButtonAbout.Ribbons = AddinExpress.MSO.ADXRibbons.adxRbAccess;
      this.adxRibbonButtonAbout.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonAbout_OnClick);
      // 
      // This AddIn
      // 
      this.AddinName = "Access.PowerTools.Add-In";
      this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaAccess;
    }
    /// <summary>
    /// Creates the container on demand, so callers get a non-null container even if
    /// InitializeComponent has not run.
    /// </summary>
    public override IContainer GetContainer()
    {
      if (components == null)
        components = new Container();
      return components;
    }

    /// <summary>
    /// COM registration and unregistration are handed entirely to Add-in Express for the given
    /// type.
    /// </summary>
    [ComRegisterFunction()]
    public static void AddinRegister(Type t)
    {
      AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
    }

    [ComUnregisterFunction()]
    public static void AddinUnregister(Type t)
    {
      AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
    }

    /// <summary>
    /// Releases the bridge from the first click, then lets the base class remove the UI controls.
    /// </summary>
    public override void UninstallControls()
    {
      myAddInDestroy();
      base.UninstallControls();
    }
    #endregion
    #region HostApplication
    /// <summary>
    /// Yields null when the host does not implement Access's _Application.
    /// </summary>
    public global::Access._Application AccessApp
    {
      get { return HostApplication as global::Access._Application; }
    }
    #endregion

    #region AddIn_Event
    /// <summary>
    /// Set only after every setup step succeeds, so a throw from Globals.Init or the bridge leaves
    /// it false and the next click retries.
    /// </summary>
    private bool _initialized = false;

    private void myAddInInitialize()
    {
      if (_initialized) return;

      Access.PowerTools.Settings.Globals.Init();
      var messageBridge = new Access.PowerTools.Add_In.Engine.AddInCommunicationBridge();
      messageBridge.SetHostApplication(AccessApp);
      Access.PowerTools.Settings.Globals.HostApplication = messageBridge;

      _initialized = true;
    }

    private bool _destroyed = false;
    private void myAddInDestroy()
    {
      if (_destroyed) return;

      // Release MessageBridge
      var messageBridge = Access.PowerTools.Settings.Globals.HostApplication
        as Access.PowerTools.Add_In.Engine.AddInCommunicationBridge;
      // If no bridge was ever published, nothing is released, but the method is still marked done.
      if (messageBridge != null)
      {
        messageBridge.SetHostApplication(null);
        Access.PowerTools.Settings.Globals.HostApplication = null;
      }

      _destroyed = true;

      GC.Collect();
    }
    #endregion

    private void adxCommandBarButtonBackup_Click(object sender)
    {
      myAddInInitialize();

      backUp();
    }

    private void adxRibbonButtonBackUp_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      myAddInInitialize();

      backUp();
    }

    /// <summary>
    /// A failure surfaces as a dialog: an exception message "Denied" shows "BackUp: Denied" and is
    /// not rethrown.
    /// </summary>
    private void backUp()
    {
      try
      {
        Engine.CommandsProcessor.BackUp();
      }
      catch (Exception ex)
      {
        Utilities.Dialogs.ShowErrorMessage("BackUp: " + ex.Message);
      }
    }

    private void adxCommandBarButtonRestore_Click(object sender)
    {
      myAddInInitialize();

      restore();
    }

    private void adxRibbonButtonRestore_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      myAddInInitialize();

      restore();
    }

    private void restore()
    {
      try
      {
        Engine.CommandsProcessor.Restore();
      }
      catch (Exception ex)
      {
        Utilities.Dialogs.ShowErrorMessage("Restore: " + ex.Message);
      }
    }

    private void adxCommandBarButtonAbout_Click(object sender)
    {
      myAddInInitialize();

      about();
    }

    private void adxRibbonButtonAbout_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      myAddInInitialize();

      about();
    }

    private void about()
    {
      try
      {
        Engine.CommandsProcessor.About();
      }
      catch (Exception ex)
      {
        Utilities.Dialogs.ShowErrorMessage("About: " + ex.Message);
      }
    }
  }
}
