public partial class CompanyInformationView
{
    protected global::System.Web.UI.WebControls.Image imgHeader;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblInformation;
    protected global::System.Web.UI.WebControls.Label lblSubHeader;
    protected global::System.Web.UI.WebControls.Label lblReqInfo;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblInfo;
    protected global::System.Web.UI.WebControls.Label lblCompanyName;
    protected global::System.Web.UI.WebControls.TextBox tbCompanyName;
    protected global::System.Web.UI.WebControls.Label lblLogo;
    protected global::System.Web.UI.HtmlControls.HtmlInputFile uploadLogo;
    protected global::System.Web.UI.WebControls.ImageButton imgbtnUpload;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow trUplLogo;
    protected global::System.Web.UI.WebControls.Image imgCompanyLogo;
    protected global::System.Web.UI.WebControls.ImageButton imgbtnDelete;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow trImgLogo;
    protected global::System.Web.UI.WebControls.Label lblHostingPackage;
    protected global::System.Web.UI.WebControls.DropDownList ddlHostingPackage;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow trHostingPackage;
    protected global::System.Web.UI.HtmlControls.HtmlTable tblCompanyInformation;
    protected global::System.Web.UI.WebControls.LinkButton lbSave;
    protected global::System.Web.UI.WebControls.LinkButton lbCancel;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
