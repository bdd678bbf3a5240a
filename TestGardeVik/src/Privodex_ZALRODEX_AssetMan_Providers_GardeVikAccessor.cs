namespace TestGardeVik {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using Privodex.ZALRODEX.AssetMan.TestLogic;
    
    
    [GeneratedCode("Microsoft.VisualStudio.TestTools.UnitTestGeneration", "1.0.0.0")]
    [DebuggerStepThrough()]
    internal class Privodex_ZALRODEX_AssetMan_Providers_GardeVikAccessor : BaseAccessor {
        
        protected static PrivateType m_privateType = new PrivateType(typeof(Privodex.ZALRODEX.AssetMan.Providers.GardeVik));
        
        internal Privodex_ZALRODEX_AssetMan_Providers_GardeVikAccessor(Privodex.ZALRODEX.AssetMan.Providers.GardeVik target) : 
                base(target, m_privateType) {
        }
        
        internal static string SelmenixLdapServer {
            get {
                string ret = ((string)(m_privateType.GetStaticField("SelmenixLdapServer")));
                return ret;
            }
            set {
                m_privateType.SetStaticField("SelmenixLdapServer", value);
            }
        }
        
        internal static string selmenixPath {
            get {
                string ret = ((string)(m_privateType.GetStaticField("selmenixPath")));
                return ret;
            }
            set {
                m_privateType.SetStaticField("selmenixPath", value);
            }
        }
        
        internal static string GetSomeSelmenixDepartmentFor(string username) {
            object[] args = new object[] {
                    username};
            string ret = ((string)(m_privateType.InvokeStatic("GetSomeSelmenixDepartmentFor", new Type[] {
                            typeof(string)}, args)));
            return ret;
        }
    }
}
