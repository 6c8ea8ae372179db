public partial class Report
{
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblSearchCreteriaHead;
    protected global::System.Web.UI.WebControls.Label lblProjectname;
    protected global::System.Web.UI.WebControls.DropDownList ddlProjects;
    protected global::System.Web.UI.WebControls.Label lblEntrykey;
    protected global::System.Web.UI.WebControls.TextBox tbEntrykey;
    protected global::System.Web.UI.WebControls.Label lblCustomername;
    protected global::System.Web.UI.WebControls.TextBox tbCustomername;
    protected global::System.Web.UI.WebControls.Label lblStartDate;
    protected global::System.Web.UI.WebControls.TextBox tbStartDate;
    protected global::AjaxControlToolkit.CalendarExtender calStartDate;
    protected global::System.Web.UI.WebControls.Label lblEndDate;
    protected global::System.Web.UI.WebControls.TextBox tbEndDate;
    protected global::AjaxControlToolkit.CalendarExtender calEndDate;
    protected global::System.Web.UI.WebControls.Label lblSearchField;
    protected global::System.Web.UI.WebControls.DropDownList ddlSearchField;
    protected global::System.Web.UI.WebControls.Label lblSearchCreteria;
    protected global::System.Web.UI.WebControls.DropDownList ddlSearchCondition;
    protected global::System.Web.UI.WebControls.Label lblSearchValue;
    protected global::System.Web.UI.WebControls.TextBox TextBoxSearchValue;
    protected global::System.Web.UI.WebControls.LinkButton lbSearch;
    protected global::System.Web.UI.WebControls.HyperLink hlGenExport;
    protected global::System.Web.UI.WebControls.LinkButton lbGenerateReport;
    protected global::System.Web.UI.WebControls.Label lblGridHeader;
    protected global::System.Web.UI.WebControls.GridView gvReports;
    protected global::System.Web.UI.WebControls.HiddenField hfReportId;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
