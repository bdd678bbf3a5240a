/*
 * Reaches the private static fields, constructors and static methods of Manager by reflection,
 * naming each member with a string. Every member goes through the one shared PrivateType for
 * Manager. Because those names are only looked up at run time, renaming a member in Manager breaks
 * these helpers only when a test calls them. Writes to static fields change state that every later
 * caller in the same process will see, so a test that sets them should restore them.
 */
namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    using Privodex.ZALRODEX.AssetMan.Logic;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using NHibernate.Cfg;
    using System;
    using System.Diagnostics.CodeAnalysis;
    
    
    /// <summary>
    ///Private Accessor for Privodex.ZALRODEX.AssetMan.Logic.Manager
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TestTools.UnitTestGeneration", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor : BaseAccessor
    {
        /// <summary>
        /// Built once per process and shared by the static helpers below and by every instance,
        /// since the constructor hands it to the base class.
        /// </summary>
        protected static global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType(typeof(global::Privodex.ZALRODEX.AssetMan.Logic.Manager));

        /// <summary>
        /// Wraps an existing Manager, so instance members are reached on that object.
        /// </summary>
        internal Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor(global::Privodex.ZALRODEX.AssetMan.Logic.Manager target) : 
                base(target, m_privateType)
        {
        }
        
        /// <summary>
        /// Gets or sets Manager's private static field "instance" by name; a write replaces the
        /// value for all code in the process until it is set again.
        /// </summary>
        internal static global::Privodex.ZALRODEX.AssetMan.Logic.Manager instance
        {
            get
            {
                global::Privodex.ZALRODEX.AssetMan.Logic.Manager ret = ((global::Privodex.ZALRODEX.AssetMan.Logic.Manager)(global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.GetStaticField("instance")));
                return ret;
            }
            set
            {
                global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.SetStaticField("instance", value);
            }
        }
        
        /// <summary>
        /// Same by-name pattern as instance, applied to the static string field; the cast assumes
        /// the field holds a string.
        /// </summary>
        internal static string NoSelmenixAccountHint
        {
            get
            {
                string ret = ((string)(global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.GetStaticField("NoSelmenixAccountHint")));
                return ret;
            }
            set
            {
                global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.SetStaticField("NoSelmenixAccountHint", value);
            }
        }

        /// <summary>
        /// Setting this lets a test put its own IUserProvider into Manager's static field before
        /// exercising code that reads it.
        /// </summary>
        internal static global::Privodex.ZALRODEX.AssetMan.Logic.IUserProvider userProvider
        {
            get
            {
                global::Privodex.ZALRODEX.AssetMan.Logic.IUserProvider ret = ((global::Privodex.ZALRODEX.AssetMan.Logic.IUserProvider)(global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.GetStaticField("userProvider")));
                return ret;
            }
            set
            {
                global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.SetStaticField("userProvider", value);
            }
        }
        
        internal static global::Privodex.ZALRODEX.AssetMan.Logic.Manager CreatePrivate()
        {
            object[] args = new object[0];
            // An empty Type array selects Manager's parameterless constructor, even when it is
            // private; the new object is returned directly, without an accessor around it.
            global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject obj = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(typeof(global::Privodex.ZALRODEX.AssetMan.Logic.Manager), new global::System.Type[0], args);
            return ((global::Privodex.ZALRODEX.AssetMan.Logic.Manager)(obj.Target));
        }
        
        /// <summary>
        ///Private Accessor para CreatePrivate
        ///</summary>
        internal static global::Privodex.ZALRODEX.AssetMan.Logic.Manager CreatePrivate(global::Privodex.ZALRODEX.AssetMan.Logic.IUserProvider userProvider)
        {
            object[] args = new object[] {
                    userProvider};
            // The explicit Type array fixes the signature to a single IUserProvider parameter, so
            // the constructor still resolves when the argument passed is null.
            global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject obj = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(typeof(global::Privodex.ZALRODEX.AssetMan.Logic.Manager), new global::System.Type[] {
                        typeof(global::Privodex.ZALRODEX.AssetMan.Logic.IUserProvider)}, args);
            return ((global::Privodex.ZALRODEX.AssetMan.Logic.Manager)(obj.Target));
        }
        
        /// <summary>
        ///Private Accessor para OnInitializeConfiguration
        ///</summary>
        internal static void OnInitializeConfiguration(global::NHibernate.Cfg.Configuration config)
        {
            object[] args = new object[] {
                    config};
            // Calls the private static method with its signature stated, which lets a null config
            // still bind to the overload that takes a Configuration.
            global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.InvokeStatic("OnInitializeConfiguration", new global::System.Type[] {
                        typeof(global::NHibernate.Cfg.Configuration)}, args);
        }
        
        /// <summary>
        ///Private Accessor para DbMgr_InitializeData
        ///</summary>
        internal static void DbMgr_InitializeData()
        {
            object[] args = new object[0];
            // Empty argument and type arrays select the overload that takes no parameters.
            global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.InvokeStatic("DbMgr_InitializeData", new global::System.Type[0], args);
        }
        
        /// <summary>
        ///Private Accessor para PrepareInitialRole
        ///</summary>
        internal static global::Privodex.ZALRODEX.AssetMan.Logic.Role PrepareInitialRole(string name, int priority, global::Privodex.ZALRODEX.AssetMan.Logic.TransferPrivileges privileges, string hint)
        {
            object[] args = new object[] {
                    name,
                    priority,
                    privileges,
                    hint};
            // The values in args must follow the same order as the Type array: name, priority
            // (boxed as an int), privileges, hint. The object that comes back is cast to Role.
            global::Privodex.ZALRODEX.AssetMan.Logic.Role ret = ((global::Privodex.ZALRODEX.AssetMan.Logic.Role)(global::Privodex.ZALRODEX.AssetMan.TestLogic.Privodex_ZALRODEX_AssetMan_Logic_ManagerAccessor.m_privateType.InvokeStatic("PrepareInitialRole", new global::System.Type[] {
                            typeof(string),
                            typeof(int),
                            typeof(global::Privodex.ZALRODEX.AssetMan.Logic.TransferPrivileges),
                            typeof(string)}, args)));
            return ret;
        }
    }
}
