using System;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>Specifies system-level priviledges.</summary>
    /// <hibernate-type class="NHibernate.Type.EnumStringType"
    ///                 assembly="Privodex.ZALRODEX.AssetMan.Logic"
    ///                 namespace="Privodex.ZALRODEX.AssetMan.Logic" />
    [Flags]
    public enum SystemPrivileges
    {
        /// <summary>Not a privilege at all, indicate no privileges applied.</summary>
        None = 0x00,
        /// <summary>May control assets, i.e. add, modify, delete asset types and assets.</summary>
        ControlAssets = 0x01,
        /// <summary>May transfer assets to other users on their behalf.</summary>
        ProxyTransfer = 0x02,
        /// <summary>May control policies, assign and revoke privileges.</summary>
        OverridePolicy = 0x04,
        /// <summary>Database administrator.</summary>
        DatabaseAdministrator = 0x08,
        /// <summary>May modify other accounts.</summary>
        AdministerAccounts = 0x10,
        /// <summary>All system privileges.</summary>
        All = None | ControlAssets | ProxyTransfer | OverridePolicy | DatabaseAdministrator | AdministerAccounts
    }

    /// <summary>Specifies priviledges for a specific class of assets.</summary>
    /// <hibernate-mapping xmlns="urn:nhibernate-mapping-2.2">
    ///   <typedef class="NHibernate.Type.EnumStringType" name="transferPrivileges">
    ///     <param name="EnumClassName">Privodex.ZALRODEX.AssetMan.Logic.TransferPrivileges</param>
    ///     <param name="Assembly">Privodex.ZALRODEX.AssetMan.Logic</param>
    ///   </typedef>
    /// </hibernate-mapping>
    [Flags]
    public enum TransferPrivileges
    {
        /// <summary>Cannot do anything.</summary>
        None = 0x00,
        /// <summary>May request a transfer, but cannot end someone else's use.</summary>
        RequestTransfer = 0x01,
        /// <summary>May approve a transfer, at which point the transfer is slated to occur.</summary>
        ApproveTransfer = 0x02,
        /// <summary>May schedule a transfer, assigns both the request and approval privileges.</summary>
        ScheduleTransfer = ApproveTransfer | RequestTransfer, // convenience
        /// <summary>May verify/check-in or end another user's use of an asset.</summary>
        VerifyTransfer = 0x04,
        /// <summary>All privileges.</summary>
        All = 0x07
    }
}
