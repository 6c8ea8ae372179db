public partial class ManageCustomers
{
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblSubHeader;
    protected global::System.Web.UI.WebControls.Label lblInformation;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.TextBox tbSearch;
    protected global::System.Web.UI.WebControls.LinkButton lbSearch;
    protected global::System.Web.UI.WebControls.HyperLink hlNewCustomer;
    protected global::System.Web.UI.WebControls.GridView gvManageCustomers;
    protected global::System.Web.UI.WebControls.TextBox tbSearch2;
    protected global::System.Web.UI.WebControls.LinkButton lbSearch2;
    protected global::System.Web.UI.WebControls.HyperLink hlNewCustomer2;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
