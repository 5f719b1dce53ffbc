/*
 * Base class that a plugin derives from. It keeps one host callback object, which the host hands
 * over through SetPluginNotify. LoadString, ExecuteCmd and SendPluginNotification forward to that
 * object, and each falls back to a fixed result when none has been set. The virtual members are
 * hooks for tabs, menus, command-line handling, configuration lifecycle events and dependency
 * checks. Their defaults do nothing or return neutral values, so a subclass overrides only the
 * ones it needs.
 */
using System;
using System.Collections.Generic;

namespace EcViewPlugin
{
    public class EcViewPluginBase
    {
        /// <summary>
        /// Published plugin API version as compile-time constants, kept separate from what
        /// GetMajApiVersion and GetMinApiVersion return.
        /// </summary>
        public const int PluginMajApiVersion = 1;
        public const int PluginMinApiVersion = 1;

        public enum ENodeType
        {
            EMaster,
            ESlave,
            ESlot,
            EGateway,
        };

        public enum EMenuType
        {
            EMain,
            EConfigDevice,
            EDiagDevice,
            EConfigSlave,
            EDiagSlave,
            EXmlFilter,
        };

        // -----------------------------------------------------------------------------------
        // Private data
        // -----------------------------------------------------------------------------------
        private IEcViewPluginChanged _notifyObject;

        // -----------------------------------------------------------------------------------
        // Public interface
        // -----------------------------------------------------------------------------------
        public virtual int GetMajApiVersion()
        {
            // The base reports version 0; a subclass overrides this to state the API version it
            // targets.
            return 0;
        }

        public virtual int GetMinApiVersion()
        {
            return 0;
        }

        /// <summary>
        /// Until this is called with a non-null object, the three forwarding methods below use
        /// their fallbacks instead of reaching the host. Passing null restores that state.
        /// </summary>
        public void SetPluginNotify(IEcViewPluginChanged notifyObject)
        {
            _notifyObject = notifyObject;
        }

        public string LoadString(int langId)
        {
            if (_notifyObject == null)
            {
                // Without a host, returns a placeholder built from the id, e.g. langId 42 gives
                // "Text(42)".
                return "Text(" + langId.ToString() + ")";
            }
            return _notifyObject.LoadString(langId);
        }

        public object ExecuteCmd(EcCmd cmd, object[] data)
        {
            if (_notifyObject == null)
            {
                // The fallback is a boxed false, not null, so a caller that casts the result to
                // bool still gets a value.
                return false;
            }
            return _notifyObject.ExecuteCmd(cmd, data);
        }

        public void SendPluginNotification(object data, string msg)
        {
            if (_notifyObject == null)
            {
                return;
            }
            _notifyObject.SendPluginNotification(data, msg);
        }

        public virtual string[] GetTabPlugins()
        {
            // Null means the plugin offers no tab plugins.
            return null;
        }

        public virtual void SortWorkspaces(List<object> workspaces, ENodeType nodeType, bool configMode, bool expertMode)
        {
        }

        public virtual object FindViewByTabViewModel(object view)
        {
            // By default the given object is returned unchanged as its own view.
            return view;
        }

        public virtual void UpdateMenu(IEcViewMenuModifier modifier, EMenuType type, object menu)
        {
        }

        public virtual string GetCmdLineUsageText()
        {
            return null;
        }
        public virtual void CheckCmdLineArgs(String[] args, bool guiIsVisible)
        {
        }
        public virtual void OnStartup()
        {
        }
        public virtual void OnShutdown()
        {
        }
        public virtual void OnNewConfiguration()
        {
        }
        public virtual void OnLoadingConfiguration()
        {
        }
        public virtual void OnLoadConfiguration()
        {
        }
        public virtual void OnSavingConfiguration()
        {
        }
        public virtual void OnSaveConfiguration()
        {
        }
        public virtual void OnGuiLoaded()
        {
        }
        public virtual bool OnUpdateDependencies(List<IEcViewEditCustomProperties> customPropertiesList, bool online)
        {
            // The default reports false and leaves the list untouched.
            return false;
        }
        public virtual bool CheckErrorStates(List<IEcViewEditCustomProperties> customPropertiesList)
        {
            return false;
        }
        public virtual void UpdateEmiFiles()
        {
        }
        public virtual void OnLanguageSwitch()
        {
        }
        public virtual void OnSelectedNodeChanged()
        {
        }
    }
}
