namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>Defines how an asset will be used during a transfer.</summary>
    /// <hibernate-type class="NHibernate.Type.EnumStringType"
    ///                 assembly="Privodex.ZALRODEX.AssetMan.Logic"
    ///                 namespace="Privodex.ZALRODEX.AssetMan.Logic" />
    public enum Uses
    {
        /// <summary>Not in use, this asset is available for general use.</summary>
        None = 0,
        /// <summary>Asset is in a general-use state, available to others.</summary>
        Public,
        /// <summary>Asset is in private use and is not available.</summary>
        Private,
        /// <summary>In for repairs or otherwise retired, no longer available.</summary>
        Retired
    }
}
