/*
 * Wraps a target object in an MSTest PrivateObject so that derived accessor classes can reach its
 * non-public members by reflection. The accessor also stands in for the target itself: ToString,
 * Equals and GetHashCode all pass through to the wrapped object.
 */
namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    /// <summary>
    /// Private Accessors wrapper for unit testing
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TestTools.UnitTestGeneration", "1.0.0.0")]
    internal class BaseAccessor
    {
        /// <summary>
        /// Set once by the constructor and left to derived accessors, which read or invoke members
        /// of the target through it.
        /// </summary>
        protected global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject m_privateObject;
        
        protected BaseAccessor(object target, global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType type)
        {
            this.m_privateObject = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(target, type);
        }
        
        /// <summary>
        /// Passes a null target, so only static members of the type can be reached; Target is then
        /// null, and the overrides below need a real target.
        /// </summary>
        protected BaseAccessor(global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType type) : 
                this(null, type)
        {
        }
        
        internal virtual object Target
        {
            get
            {
                return this.m_privateObject.Target;
            }
        }
        
        public override string ToString()
        {
            return this.Target.ToString();
        }
        
        public override bool Equals(object obj)
        {
            // Unwraps another accessor first, so two accessors over one object compare equal, and
            // an accessor also equals the raw object it wraps.
            if (typeof(BaseAccessor).IsInstanceOfType(obj))
            {
                obj = ((BaseAccessor)(obj)).Target;
            }
            return this.Target.Equals(obj);
        }
        
        public override int GetHashCode()
        {
            return this.Target.GetHashCode();
        }
    }
}
