// Stand-in for Add-in Express (AddinExpress.MSO), the framework that loads the add-in into
// Microsoft Access and shows its command bar and ribbon, which these machines can't have. Only
// the members that the add-in calls are here, plus the host's part: connecting the module to the
// host's application object, clicking a button and disconnecting.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public enum ADXOfficeHostApp
    {
        ohaAccess = 5
    }

    public enum ADXRibbons
    {
        adxRbAccess = 1
    }

    public interface IRibbonControl
    {
    }

    public delegate void ADXClick_EventHandler(object sender);

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public class ADXAddinModule : Component
    {
        /// <summary>
        /// The key under the current user's registry key where Access looks for add-ins.
        /// </summary>
        public const string ACCESS_ADDINS_KEY = @"Software\Microsoft\Office\Access\Addins";

        public object HostApplication { get; private set; }

        public string AddinName { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        /// <summary>
        /// The host loads the add-in: the module gets the host's application object.
        /// </summary>
        public void ConnectToHost(object application)
        {
            HostApplication = application;
        }

        /// <summary>
        /// The host unloads the add-in: its controls are removed.
        /// </summary>
        public void DisconnectFromHost()
        {
            UninstallControls();
            HostApplication = null;
        }

        public static void ADXRegister(Type t)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ACCESS_ADDINS_KEY + @"\" + progId(t)))
            {
                key.SetValue("FriendlyName", t.FullName);
                key.SetValue("LoadBehavior", 3);
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(ACCESS_ADDINS_KEY + @"\" + progId(t), false);
        }

        private static string progId(Type t)
        {
            ProgIdAttribute[] attributes = (ProgIdAttribute[])t.GetCustomAttributes(typeof(ProgIdAttribute), false);
            return attributes.Length > 0 ? attributes[0].Value : t.FullName;
        }
    }

    public class ADXCommandBar : Component
    {
        public ADXCommandBar(IContainer container)
        {
            container.Add(this);
            Controls = new List<Component>();
        }

        public string CommandBarName { get; set; }

        public string CommandBarTag { get; set; }

        public List<Component> Controls { get; private set; }

        public int UpdateCounter { get; set; }
    }

    public class ADXCommandBarButton : Component
    {
        public ADXCommandBarButton(IContainer container)
        {
            container.Add(this);
        }

        public event ADXClick_EventHandler Click;

        public string Caption { get; set; }

        public string ControlTag { get; set; }

        public Color ImageTransparentColor { get; set; }

        public int UpdateCounter { get; set; }

        /// <summary>
        /// The user clicks the button in the host.
        /// </summary>
        public void PerformClick()
        {
            if (Click != null)
            {
                Click(this);
            }
        }
    }

    public class ADXRibbonTab : Component
    {
        public ADXRibbonTab(IContainer container)
        {
            container.Add(this);
            Controls = new List<Component>();
        }

        public string Caption { get; set; }

        public List<Component> Controls { get; private set; }

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonGroup : Component
    {
        public ADXRibbonGroup(IContainer container)
        {
            container.Add(this);
            Controls = new List<Component>();
        }

        public string Caption { get; set; }

        public List<Component> Controls { get; private set; }

        public string Id { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonButton : Component, IRibbonControl
    {
        public ADXRibbonButton(IContainer container)
        {
            container.Add(this);
        }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public string Caption { get; set; }

        public string Id { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbons Ribbons { get; set; }

        /// <summary>
        /// The user clicks the button on the ribbon.
        /// </summary>
        public void PerformClick()
        {
            if (OnClick != null)
            {
                OnClick(this, this, false);
            }
        }
    }
}
