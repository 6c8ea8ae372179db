using System.Web.UI.WebControls;

/// <summary>
/// Holds the project, module and installation code type dropdowns in session so that Ajax calls and
/// later postbacks work on the same lists.
/// </summary>
public class CreateAdditionalKeyInfo
{
    private DropDownList ddlProjects;
    private DropDownList ddlModules;
    private DropDownList ddlInstCodeTypes;
    public DropDownList Projects
    {
        get { return ddlProjects; }
        set { ddlProjects = value; }
    }
    public DropDownList Modules
    {
        get { return ddlModules; }
        set { ddlModules = value; }
    }
    public DropDownList InstCodeTypes
    {
        get { return ddlInstCodeTypes; }
        set { ddlInstCodeTypes = value; }
    }
}
