public partial class ASMaster : System.Web.UI.MasterPage {
    
    /// <summary>
    /// Control fields bound by ID from the master markup; renaming one requires the same ID change
    /// there.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder cphHead;
    
    protected global::LPWASInterface.LPWASHeader header;
    
    protected global::LPWASInterface.LPWASTabulators tabs;
    
    protected global::LPWASInterface.LPWASSidebar sidebar;
    
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl sb;
    
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ResizeBarImgCell;
    
    protected global::System.Web.UI.ScriptManager smAS;
    
    protected global::System.Web.UI.WebControls.ContentPlaceHolder cphMainPage;
    
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl mp;
    
    protected global::System.Web.UI.HtmlControls.HtmlForm frmAS3;
    
    /// <summary>
    /// Context.Profile cast to DefaultProfile; hides the base Profile so pages get the typed form.
    /// </summary>
    protected new global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    /// Context.ApplicationInstance cast to global_asax, giving the application class's members
    /// without a cast at each use.
    /// </summary>
    protected new global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
