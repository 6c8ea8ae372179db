/*
 * Creates, edits and deletes one customer record, and manages which activation keys are assigned
 * to it. Page_Load first checks the session login and the CreateKeys right. On the first request
 * it loads the customer, or a blank one for option=new, keeps it in session under "customer" plus
 * its id, and fills the labels, lists, boxes and key grid. On postbacks it restores that customer,
 * runs a pending customer delete or key add, and rebinds the grid. Every database step shares the
 * session-held SJDBProperty, opening it, working, and closing it in a finally block, while hidden
 * fields carry the id, origin, page index and delete question between requests.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;


using log4net;
using AjaxPro;
using MKLanguageCollection;
using BrimeVik;
using LPWASInterface;
using PelteLin.NET;
using LpWeb;

public partial class ManageCustomer : System.Web.UI.Page
{
  #region member-variables

  /// <summary>
  /// Only FillGrid's SqlDataAdapter uses this connection, and the adapter opens and closes it
  /// around Fill when it is closed, so nothing here opens or closes it directly.
  /// </summary>
  private SqlConnection sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
  /// <summary>
  /// Assigned from the "LPWebFrontend" session entry at the start of Page_Load. It supplies the UI
  /// language, the logged-in user record and the display helpers, so every method that reads it
  /// must run after that assignment.
  /// </summary>
  private LPWebFrontend lpwebfrontend;

  /// <summary>
  /// The customer being edited. On the first request Page_Load loads it or creates a blank one; on
  /// postbacks it comes back from the session entry "customer" plus hfCustomerId, e.g.
  /// "customer42", or "customer-1" for a customer not yet saved.
  /// </summary>
  private CustomerInfo customer;
  /// <summary>
  /// Shared through the "dbp" session entry, so one instance serves every request of a session.
  /// Callers open it with empty arguments, do their work, and close it in finally only when Open is
  /// true.
  /// </summary>
  private SJDBProperty dbp;
  private DataTable dtActivations;
  /// <summary>
  /// Rebuilt on each FillGrid call together with dtActivations and sqlData; nothing reads them
  /// between requests.
  /// </summary>
  private GridViewFrame gvfActivations;
  private SqlDataAdapter sqlData;

  private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

  #endregion

  protected new System.Web.Profile.DefaultProfile Profile
  {
    get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
  }

  new protected ASP.global_asax ApplicationInstance
  {
    get { return (ASP.global_asax)Context.ApplicationInstance; }
  }

  /// <summary>
  /// Typed access to the master page, so Page_Load can set its Theme without a cast.
  /// </summary>
  new public ASMaster Master
  {
    get { return (ASMaster)base.Master; }
  }

  #region private methods

  /// <summary>
  /// Reduces a request or hidden-field value to the integer text placed in the SQL strings below. A
  /// failed parse leaves id at 0, so "42" gives "42", "-1" gives "-1", and "", null or "4 2" all
  /// give "0", which makes the query look for id 0 instead of carrying the raw text.
  /// </summary>
  private static string SqlId(string value)
  {
    int id;
    int.TryParse(value, out id);
    return id.ToString();
  }

  /// <summary>
  /// Removes every key assignment of the customer, then sets the customer's State to 2 and stores
  /// it, both inside one transaction. Page_Load calls this on a postback whose hfDoDelete field is
  /// "true"; on success the user is sent back to the customer list at page PI.
  /// </summary>
  private void DeleteCustomer()
  {
    try
    {
      dbp.open("", "");

      // Start Transaction
      dbp.startTransaction();

      // Delete any entries in the assign-table
      dbp.execQuery("delete from tblCustomerInfoWASActivation where idxCustomerInfo = " + customer.getFieldByName("idCustomerInfo").AsString);

      // Delete the customer
      customer.State = 2;
      // A false result from storeInRecord is turned into an exception, so the catch block rolls
      // back the assignment delete already run in this transaction.
      if (!customer.storeInRecord(dbp))
        throw new Exception("Unable to delete the customer!");

      // Commit Transaction
      dbp.commit();

      // Redirect after successful deletion
      Response.Redirect("ManageCustomers.aspx?PI=" + hfPageCount.Value);
    }
    catch (System.Threading.ThreadAbortException)
    {
      // Response.Redirect ends the request by throwing ThreadAbortException after the commit;
      // rethrowing it keeps the general catch from rolling back and reporting an error for a
      // delete that succeeded.
      throw;
    }
    catch (Exception ex)
    {
      // The page stays open with an error naming the first name, last name and customer number
      // taken from the text boxes, not from the customer object.
      dbp.rollback();

      log.Error("ManageCustomer.DeleteCustomer causes an exception: ", ex);

      // show error label
      lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "delete.failed", tbFirstname.Text, tbLastname.Text, tbCustomerNumber.Text);
      lblError.Visible = true;
    }
    finally
    {
      // Guarded so a connection that never opened, for example when open itself threw, is not
      // closed.
      if (dbp.Open == true)
        dbp.close();
    }
  }

  /// <summary>
  /// Copies every input control into the in-memory customer and stores it through dbp. A failed
  /// store or any exception shows the save.failed error and leaves the form as typed. Success
  /// either redirects to the calling page or refreshes the audit labels and the delete question in
  /// place.
  /// </summary>
  private void SaveCustomer()
  {
    // CheckRequired fills lblError itself, so a false result simply skips saving with that message
    // already shown.
    if (CheckRequired())
    {
      try
      {
        // Store values into object
        customer.getFieldByName("Companyname").AsString = tbCompanyname.Text;
        customer.getFieldByName("JobTitle").AsString = tbJobTitle.Text;
        customer.getFieldByName("AcademicTitle").AsString = tbAcademicTitle.Text;
        customer.getFieldByName("Salutation").AsString = tbSalutation.Text;
        customer.getFieldByName("Firstname").AsString = tbFirstname.Text;
        customer.getFieldByName("Lastname").AsString = tbLastname.Text;
        customer.getFieldByName("StreetAddress1").AsString = tbStreetAddress1.Text;
        customer.getFieldByName("StreetAddress2").AsString = tbStreetAddress2.Text;
        customer.getFieldByName("ZIP").AsString = tbZip.Text;
        customer.getFieldByName("City").AsString = tbCity.Text;
        customer.getFieldByName("State").AsString = tbState.Text;
        // Country and Language take the list values: the country name for countries, the numeric
        // code from FillCombos for languages. The empty first item stores "".
        customer.getFieldByName("Country").AsString = ddlCountries.SelectedValue;
        customer.getFieldByName("Phone1").AsString = tbPhone1.Text;
        customer.getFieldByName("Phone2").AsString = tbPhone2.Text;
        customer.getFieldByName("CustomerNumber").AsString = tbCustomerNumber.Text;
        customer.getFieldByName("Email").AsString = tbEmail.Text;
        customer.getFieldByName("Language").AsString = ddlLanguages.SelectedValue;
        customer.getFieldByName("WebAddress").AsString = tbWebAddress.Text;
        customer.getFieldByName("Projectname").AsString = tbProjectname.Text;
        // The four newsletter checkboxes map to boolean fields; every other field is stored as a
        // string.
        customer.getFieldByName("Newsletter1").AsBoolean = chkNewsletter1.Checked;
        customer.getFieldByName("Newsletter2").AsBoolean = chkNewsletter2.Checked;
        customer.getFieldByName("Newsletter3").AsBoolean = chkNewsletter3.Checked;
        customer.getFieldByName("Newsletter4").AsBoolean = chkNewsletter4.Checked;
        customer.getFieldByName("Customer1").AsString = tbCustomer1.Text;
        customer.getFieldByName("Customer2").AsString = tbCustomer2.Text;

        dbp.open("", "");
        // Set right before storing, so the store runs with the logged-in user name on the helper.
        // The CreatedBy and ModifiedBy values shown afterwards are read back from the customer
        // object.
        dbp.CurrentUser = lpwebfrontend.userloggedin.getFieldByName("Username").AsString;
        // Store Object
        if (customer.storeInRecord(dbp) == true)
        {
          // A new customer now has its id: AddKey, the grid and the session entry use it from here on
          hfCustomerId.Value = customer.getFieldByName("idCustomerInfo").AsString;
          // Saved under the key built from the id just read; the next postback restores the
          // customer with that key.
          Session["customer" + hfCustomerId.Value] = customer;
          // Check if we came from the CreateSerialnumber-Site
          switch (hfOrigin.Value)
          {
            // Origins cs, ca, ar and ak return to their calling page once saved. Any other origin,
            // including none, falls through and stays on this page.
            case "cs":
              Response.Redirect("CreateSerialnumber.aspx");
              break;
            case "ca":
              Response.Redirect("CreateAdditionalKey.aspx");
              break;
            case "ar":
              Response.Redirect("AddActivationRequest.aspx");
              break;
            case "ak":
              Response.Redirect("AddKey.aspx");
              break;
          }

          // Reached only when no redirect happened. The page then shows the stored timestamps,
          // converted by DB2DisplayValue, and the user names kept with the record.
          lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 407);
          lblInfo.Visible = true;
          lblCreatedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(customer.getFieldByName("Created").AsString, "");
          lblCreatedByTxt.Text = customer.getFieldByName("CreatedBy").AsString;
          lblModifiedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(customer.getFieldByName("Modified").AsString, "");
          lblModifiedByTxt.Text = customer.getFieldByName("ModifiedBy").AsString;

          // Rebuilt because the names or the customer number may have changed in this save.
          FillDeleteQuestion();

          // Page_Load hides delete for a new customer. Now that a stored record exists, the delete
          // image and link are shown.
          if (imgDelete.Visible == false)
          {
            imgDelete.Visible = true;
            lbDelete.Visible = true;
          }
        }
        else
        {
          lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
          lblError.Visible = true;
        }
      }
      catch (Exception ex)
      {
        // Exceptions while copying fields, opening the connection or storing all end here. The
        // customer object may already hold the typed values even though nothing was stored.
        log.Error("ManageCustomer.SaveCustomer causes an exception: ", ex);
        lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
        lblError.Visible = true;
      }
      finally
      {
        if (dbp.Open == true)
          dbp.close();
      }
    }
  }

  /// <summary>
  /// Assigns the activation whose EntryKey was typed into tbKey to the current customer. It first
  /// looks for an existing assignment of that key to this customer and reports it instead of
  /// inserting a second link.
  /// </summary>
  private void AddKey()
  {
    try
    {
      string theKey = tbKey.Value;

      // Cleared before any database work, so the value is not posted again on the next postback,
      // where Page_Load would call AddKey once more. This holds even when the add fails.
      tbKey.Value = "";

      dbp.open("", "");

      string query;
      // Doubling single quotes keeps the key inside its SQL string literal, e.g. ab'c becomes
      // ab''c.
      string safeKey = theKey.Replace("'", "''");
      string customerId = SqlId(hfCustomerId.Value);

      // Check if the key and the customer is already assigned
      query = "select * from tblCustomerInfoWASActivation CIA inner join tblCustomerInfo C on CIA.idxCustomerInfo = C.idCustomerInfo inner join tblWASActivation A on CIA.idxWASActivation = A.idWASActivation where C.idCustomerInfo = " + customerId + " and A.EntryKey = '" + safeKey + "'";

      // The joins need the customer row and the activation row as well as the link row, so only an
      // assignment of this exact key to this customer counts as already present.
      if (dbp.existsRecord(query))
      {
        // Messages in AddKey and DeleteKey take the language from the logged-in user's Language
        // field, not from lpwebfrontend.Language as the other methods do.
        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 410);
        lblError.Visible = true;
      }
      else
      {
        // Assign the key to the customer
        query = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation)(select top 1 " + customerId + ", idWASActivation from tblWASActivation where EntryKey = '" + safeKey + "')";

        // The insert looks up the activation id by EntryKey. Top 1 takes a single row when several
        // activations share the key, and with no matching key the select yields no row to insert.
        // The result of execQuery alone decides between the info text and the error text.
        if (dbp.execQuery(query))
        {
          lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 411);

          lblInfo.Visible = true;
        }
        else
        {
          lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 412);
          lblError.Visible = true;
        }
      }

    }
    catch (Exception ex)
    {
      log.Error("ManageCustomer.AddKey causes an exception: ", ex);
      lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 412);
      lblError.Visible = true;
    }
    finally
    {
      if (dbp.Open == true)
        dbp.close();
    }
  }

  /// <summary>
  /// Removes only the link between activation keyId and the current customer; both records stay in
  /// place. Page_Load calls it on a first request that carries MKWebRF_idWASActivation.
  /// </summary>
  private void DeleteKey(string keyId)
  {
    try
    {
      string query;

      dbp.open("", "");

      // Remove the assignment
      query = "delete from tblCustomerInfoWASActivation where idxWASActivation = " + SqlId(keyId) + " and idxCustomerInfo = " + SqlId(hfCustomerId.Value);

      // Both ids pass through SqlId, so a non-numeric keyId becomes 0 and the delete can only
      // match id 0.
      if (dbp.execQuery(query))
      {
        lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 413);
        lblInfo.Visible = true;
      }
      else
      {
        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 414);
        lblError.Visible = true;
      }

    }
    catch (Exception ex)
    {
      log.Error("ManageCustomer.DeleteKey causes an exception: ", ex);
      lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.userloggedin.getFieldByName("Language").AsString, 414);
      lblError.Visible = true;
    }
    finally
    {
      if (dbp.Open == true)
        dbp.close();
    }
  }

  /// <summary>
  /// Checks if all required fields are set correctly. If any field is missing, an error is shown and the functionreturns false. Otherwise true is returned.
  /// </summary>
  ///
  private bool CheckRequired()
  {
    log.Debug("MngCust.CheckRequired called");

    // The company name is the only required field. Emptiness is tested on the result of
    // ValidateString, not on the raw text.
    bool allOK = true;

    // Check for Companyname
    if (LPWebFrontend.ValidateString(tbCompanyname.Text) == "")
    {
      allOK = false;
      // FillLabels appends ":" to the caption, so the colon is stripped to put the bare field name
      // into the message.
      lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblCompanyname.Text.Replace(":", ""));
      lblError.Visible = true;
    }

    return allOK;
  }

  /// <summary>
  /// Sets every caption from the language collection in lpwebfrontend.Language and appends ":" to
  /// field captions. Page_Load calls it only on the first request.
  /// </summary>
  private void FillLabels()
  {
    log.Debug("MngCust.FillLabels called");

    lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);

    lblCompanyname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                          192) + ":";
    lblJobTitle.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                       197) + ":";
    lblAcademicTitle.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                            196) + ":";
    // Two texts are joined into one caption, separated by " / ".
    lblFirstname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                        195) + " / " +
                        LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                        193) + ":";
    lblLastname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                       194) + ":";
    lblStreetAddress1.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                             198) +
                             ":";
    lblStreetAddress2.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                             199) +
                             ":";
    lblZip.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                  200) + ":";
    lblCity.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                   201) + ":";
    lblState.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                    202) + ":";
    lblCountry.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                      203) + ":";
    lblPhone1.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                     204) + ":";
    lblPhone2.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                     205) + ":";
    lblCustomerNumber.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                             406) +
                             ":";
    lblEmail.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                    45) + ":";
    lblLanguage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                       206) + ":";
    lblWebAddress.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                         207) + ":";
    lblProjectname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                          85) + ":";
    lblNewsletter1.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                          208) + ":";
    lblCustomer1.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                        212) + ":";
    lblCustomer2.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,
                                                        213) + ":";
    lblCreated.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 89) + ":";
    lblCreatedBy.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 90) + ":";
    lblModified.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 91) + ":";
    lblModifiedBy.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 92) + ":";
    lblCompanyId.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 480) + ":";

    lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 408) + ":";

    // "-1" marks a customer not yet saved, so the sub-header uses a different text than when an
    // existing customer is edited.
    if (hfCustomerId.Value == "-1")
      lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 403);
    else
      lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 409);

    lblReqInfo.Text = " = " + LanguageCollection.getTextForID(lpwebfrontend.Language, 11);

    lbSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
    lbDelete.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 236);
    lbCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
  }

  /// <summary>
  /// Rebuilds both lists from scratch, each starting with an empty item. FillTextBoxes selects that
  /// item for a new customer, and keeping it stores "".
  /// </summary>
  private void FillCombos()
  {
    ddlLanguages.Items.Clear();
    ddlLanguages.Items.Add(new ListItem("", ""));
    // Each language item shows localized text but keeps a fixed numeric code as its value. The
    // Language field stores that code, and FillTextBoxes selects the item by it.
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2600), "10000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2601), "20000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2602), "30000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2603), "40000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2604), "50000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2605), "60000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2606), "70000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2607), "80000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2608), "90000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2609), "100000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2610), "110000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2611), "120000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2612), "130000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2613), "140000"));
    ddlLanguages.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2614), "150000"));


    ddlCountries.Items.Clear();
    ddlCountries.Items.Add(new ListItem("", ""));
    // Add(string) gives an item the same text and value, so the Country field stores the name as
    // shown. A stored country must match this text exactly to be selected again.
    ddlCountries.Items.Add("Afghanistan");
    ddlCountries.Items.Add("Albania");
    ddlCountries.Items.Add("Algeria");
    ddlCountries.Items.Add("Andorra");
    ddlCountries.Items.Add("Angola");
    ddlCountries.Items.Add("Antigua & Deps");
    ddlCountries.Items.Add("Argentina");
    ddlCountries.Items.Add("Armenia");
    ddlCountries.Items.Add("Australia");
    ddlCountries.Items.Add("Austria");
    ddlCountries.Items.Add("Azerbaijan");
    ddlCountries.Items.Add("Bahamas");
    ddlCountries.Items.Add("Bahrain");
    ddlCountries.Items.Add("Bangladesh");
    ddlCountries.Items.Add("Barbados");
    ddlCountries.Items.Add("Belarus");
    ddlCountries.Items.Add("Belgium");
    ddlCountries.Items.Add("Belize");
    ddlCountries.Items.Add("Benin");
    ddlCountries.Items.Add("Bhutan");
    ddlCountries.Items.Add("Bolivia");
    ddlCountries.Items.Add("Bosnia Herzegovina");
    ddlCountries.Items.Add("Botswana");
    ddlCountries.Items.Add("Brazil");
    ddlCountries.Items.Add("Brunei");
    ddlCountries.Items.Add("Bulgaria");
    ddlCountries.Items.Add("Burkina");
    ddlCountries.Items.Add("Burundi");
    ddlCountries.Items.Add("Cambodia");
    ddlCountries.Items.Add("Cameroon");
    ddlCountries.Items.Add("Canada");
    ddlCountries.Items.Add("Cape Verde");
    ddlCountries.Items.Add("Central African Rep");
    ddlCountries.Items.Add("Chad");
    ddlCountries.Items.Add("Chile");
    ddlCountries.Items.Add("China");
    ddlCountries.Items.Add("Colombia");
    ddlCountries.Items.Add("Comoros");
    ddlCountries.Items.Add("Congo");
    ddlCountries.Items.Add("Congo {Democratic Rep}");
    ddlCountries.Items.Add("Costa Rica");
    ddlCountries.Items.Add("Croatia");
    ddlCountries.Items.Add("Cuba");
    ddlCountries.Items.Add("Cyprus");
    ddlCountries.Items.Add("Czech Republic");
    ddlCountries.Items.Add("Denmark");
    ddlCountries.Items.Add("Djibouti");
    ddlCountries.Items.Add("Dominica");
    ddlCountries.Items.Add("Dominican Republic");
    ddlCountries.Items.Add("East Timor");
    ddlCountries.Items.Add("Ecuador");
    ddlCountries.Items.Add("Egypt");
    ddlCountries.Items.Add("El Salvador");
    ddlCountries.Items.Add("Equatorial Guinea");
    ddlCountries.Items.Add("Eritrea");
    ddlCountries.Items.Add("Estonia");
    ddlCountries.Items.Add("Ethiopia");
    ddlCountries.Items.Add("Fiji");
    ddlCountries.Items.Add("Finland");
    ddlCountries.Items.Add("France");
    ddlCountries.Items.Add("Gabon");
    ddlCountries.Items.Add("Gambia");
    ddlCountries.Items.Add("Georgia");
    ddlCountries.Items.Add("Germany");
    ddlCountries.Items.Add("Ghana");
    ddlCountries.Items.Add("Greece");
    ddlCountries.Items.Add("Grenada");
    ddlCountries.Items.Add("Guatemala");
    ddlCountries.Items.Add("Guinea");
    ddlCountries.Items.Add("Guinea-Bissau");
    ddlCountries.Items.Add("Guyana");
    ddlCountries.Items.Add("Haiti");
    ddlCountries.Items.Add("Honduras");
    ddlCountries.Items.Add("Hungary");
    ddlCountries.Items.Add("Iceland");
    ddlCountries.Items.Add("India");
    ddlCountries.Items.Add("Indonesia");
    ddlCountries.Items.Add("Iran");
    ddlCountries.Items.Add("Iraq");
    ddlCountries.Items.Add("Ireland {Republic}");
    ddlCountries.Items.Add("Israel");
    ddlCountries.Items.Add("Italy");
    ddlCountries.Items.Add("Ivory Coast");
    ddlCountries.Items.Add("Jamaica");
    ddlCountries.Items.Add("Japan");
    ddlCountries.Items.Add("Jordan");
    ddlCountries.Items.Add("Kazakhstan");
    ddlCountries.Items.Add("Kenya");
    ddlCountries.Items.Add("Kiribati");
    ddlCountries.Items.Add("Korea North");
    ddlCountries.Items.Add("Korea South");
    ddlCountries.Items.Add("Kosovo");
    ddlCountries.Items.Add("Kuwait");
    ddlCountries.Items.Add("Kyrgyzstan");
    ddlCountries.Items.Add("Laos");
    ddlCountries.Items.Add("Latvia");
    ddlCountries.Items.Add("Lebanon");
    ddlCountries.Items.Add("Lesotho");
    ddlCountries.Items.Add("Liberia");
    ddlCountries.Items.Add("Libya");
    ddlCountries.Items.Add("Liechtenstein");
    ddlCountries.Items.Add("Lithuania");
    ddlCountries.Items.Add("Luxembourg");
    ddlCountries.Items.Add("Macedonia");
    ddlCountries.Items.Add("Madagascar");
    ddlCountries.Items.Add("Malawi");
    ddlCountries.Items.Add("Malaysia");
    ddlCountries.Items.Add("Maldives");
    ddlCountries.Items.Add("Mali");
    ddlCountries.Items.Add("Malta");
    ddlCountries.Items.Add("Marshall Islands");
    ddlCountries.Items.Add("Mauritania");
    ddlCountries.Items.Add("Mauritius");
    ddlCountries.Items.Add("Mexico");
    ddlCountries.Items.Add("Micronesia");
    ddlCountries.Items.Add("Moldova");
    ddlCountries.Items.Add("Monaco");
    ddlCountries.Items.Add("Mongolia");
    ddlCountries.Items.Add("Montenegro");
    ddlCountries.Items.Add("Morocco");
    ddlCountries.Items.Add("Mozambique");
    ddlCountries.Items.Add("Myanmar, {Burma}");
    ddlCountries.Items.Add("Namibia");
    ddlCountries.Items.Add("Nauru");
    ddlCountries.Items.Add("Nepal");
    ddlCountries.Items.Add("Netherlands");
    ddlCountries.Items.Add("New Zealand");
    ddlCountries.Items.Add("Nicaragua");
    ddlCountries.Items.Add("Niger");
    ddlCountries.Items.Add("Nigeria");
    ddlCountries.Items.Add("Norway");
    ddlCountries.Items.Add("Oman");
    ddlCountries.Items.Add("Pakistan");
    ddlCountries.Items.Add("Palau");
    ddlCountries.Items.Add("Panama");
    ddlCountries.Items.Add("Papua New Guinea");
    ddlCountries.Items.Add("Paraguay");
    ddlCountries.Items.Add("Peru");
    ddlCountries.Items.Add("Philippines");
    ddlCountries.Items.Add("Poland");
    ddlCountries.Items.Add("Portugal");
    ddlCountries.Items.Add("Qatar");
    ddlCountries.Items.Add("Romania");
    ddlCountries.Items.Add("Russian Federation");
    ddlCountries.Items.Add("Rwanda");
    ddlCountries.Items.Add("St Kitts & Nevis");
    ddlCountries.Items.Add("St Lucia");
    ddlCountries.Items.Add("Saint Vincent & the Grenadines");
    ddlCountries.Items.Add("Samoa");
    ddlCountries.Items.Add("San Marino");
    ddlCountries.Items.Add("Sao Tome & Principe");
    ddlCountries.Items.Add("Saudi Arabia");
    ddlCountries.Items.Add("Senegal");
    ddlCountries.Items.Add("Serbia");
    ddlCountries.Items.Add("Seychelles");
    ddlCountries.Items.Add("Sierra Leone");
    ddlCountries.Items.Add("Singapore");
    ddlCountries.Items.Add("Slovakia");
    ddlCountries.Items.Add("Slovenia");
    ddlCountries.Items.Add("Solomon Islands");
    ddlCountries.Items.Add("Somalia");
    ddlCountries.Items.Add("South Africa");
    ddlCountries.Items.Add("Spain");
    ddlCountries.Items.Add("Sri Lanka");
    ddlCountries.Items.Add("Sudan");
    ddlCountries.Items.Add("Suriname");
    ddlCountries.Items.Add("Swaziland");
    ddlCountries.Items.Add("Sweden");
    ddlCountries.Items.Add("Switzerland");
    ddlCountries.Items.Add("Syria");
    ddlCountries.Items.Add("Taiwan");
    ddlCountries.Items.Add("Tajikistan");
    ddlCountries.Items.Add("Tanzania");
    ddlCountries.Items.Add("Thailand");
    ddlCountries.Items.Add("Togo");
    ddlCountries.Items.Add("Tonga");
    ddlCountries.Items.Add("Trinidad & Tobago");
    ddlCountries.Items.Add("Tunisia");
    ddlCountries.Items.Add("Turkey");
    ddlCountries.Items.Add("Turkmenistan");
    ddlCountries.Items.Add("Tuvalu");
    ddlCountries.Items.Add("Uganda");
    ddlCountries.Items.Add("Ukraine");
    ddlCountries.Items.Add("United Arab Emirates");
    ddlCountries.Items.Add("United Kingdom");
    ddlCountries.Items.Add("United States");
    ddlCountries.Items.Add("Uruguay");
    ddlCountries.Items.Add("Uzbekistan");
    ddlCountries.Items.Add("Vanuatu");
    ddlCountries.Items.Add("Vatican City");
    ddlCountries.Items.Add("Venezuela");
    ddlCountries.Items.Add("Vietnam");
    ddlCountries.Items.Add("Yemen");
    ddlCountries.Items.Add("Zambia");
    ddlCountries.Items.Add("Zimbabwe");
  }

  ///<summary>
  ///Fills the textBoxes with the read information
  ///</summary>
  ///
  private void FillTextBoxes()
  {
    log.Debug("MngCust.FillTextBoxes called");

    // An empty id leaves all controls as they are. "-1" blanks every field for a new customer, and
    // any other id copies the loaded customer into the controls.
    if (hfCustomerId.Value != "")
    {
      if (hfCustomerId.Value == "-1")
      {
        tbCompanyname.Text = "";
        tbJobTitle.Text = "";
        tbAcademicTitle.Text = "";
        tbSalutation.Text = "";
        tbFirstname.Text = "";
        tbLastname.Text = "";
        tbStreetAddress1.Text = "";
        tbStreetAddress2.Text = "";
        tbZip.Text = "";
        tbCity.Text = "";
        tbState.Text = "";
        // Index 0 is the empty item that FillCombos adds first.
        ddlCountries.SelectedIndex = 0;
        tbPhone1.Text = "";
        tbPhone2.Text = "";
        tbCustomerNumber.Text = "";
        tbEmail.Text = "";
        ddlLanguages.SelectedIndex = 0;
        tbWebAddress.Text = "";
        tbProjectname.Text = "";
        chkNewsletter1.Text = "";
        chkNewsletter2.Text = "";
        chkNewsletter3.Text = "";
        chkNewsletter4.Text = "";
        tbCustomer1.Text = "";
        tbCustomer2.Text = "";
        lblCreatedTxt.Text = "";
        lblCreatedByTxt.Text = "";
        lblModifiedTxt.Text = "";
        lblModifiedByTxt.Text = "";
      }
      else
      {
        tbCompanyname.Text = customer.getFieldByName("Companyname").AsString;
        tbJobTitle.Text = customer.getFieldByName("JobTitle").AsString;
        tbAcademicTitle.Text = customer.getFieldByName("AcademicTitle").AsString;
        tbSalutation.Text = customer.getFieldByName("Salutation").AsString;
        tbFirstname.Text = customer.getFieldByName("Firstname").AsString;
        tbLastname.Text = customer.getFieldByName("Lastname").AsString;
        tbStreetAddress1.Text = customer.getFieldByName("StreetAddress1").AsString;
        tbStreetAddress2.Text = customer.getFieldByName("StreetAddress2").AsString;
        tbZip.Text = customer.getFieldByName("ZIP").AsString;
        tbCity.Text = customer.getFieldByName("City").AsString;
        tbState.Text = customer.getFieldByName("State").AsString;
        // Setting SelectedValue to a value that is not in the list throws. The empty catch then
        // keeps the selection the list already had, so a stored country or language outside these
        // lists still loads without an error.
        try
        {
          ddlCountries.SelectedValue = customer.getFieldByName("Country").AsString;
        }
        catch (Exception)
        {
        }
        tbPhone1.Text = customer.getFieldByName("Phone1").AsString;
        tbPhone2.Text = customer.getFieldByName("Phone2").AsString;
        tbCustomerNumber.Text = customer.getFieldByName("CustomerNumber").AsString;
        tbEmail.Text = customer.getFieldByName("Email").AsString;
        try
        {
          ddlLanguages.SelectedValue = customer.getFieldByName("Language").AsString;
        }
        catch (Exception)
        {
        }
        tbWebAddress.Text = customer.getFieldByName("WebAddress").AsString;
        tbProjectname.Text = customer.getFieldByName("Projectname").AsString;
        chkNewsletter1.Checked = customer.getFieldByName("Newsletter1").AsBoolean;
        chkNewsletter2.Checked = customer.getFieldByName("Newsletter2").AsBoolean;
        chkNewsletter3.Checked = customer.getFieldByName("Newsletter3").AsBoolean;
        chkNewsletter4.Checked = customer.getFieldByName("Newsletter4").AsBoolean;
        tbCustomer1.Text = customer.getFieldByName("Customer1").AsString;
        tbCustomer2.Text = customer.getFieldByName("Customer2").AsString;
        lblCreatedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(customer.getFieldByName("Created").AsString, "");
        lblCreatedByTxt.Text = customer.getFieldByName("CreatedBy").AsString;
        lblModifiedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(customer.getFieldByName("Modified").AsString, "");
        lblModifiedByTxt.Text = customer.getFieldByName("ModifiedBy").AsString;

        // Built here so the confirmation text matches the loaded names and number.
        FillDeleteQuestion();
      }
    }
  }

  /// <summary>
  /// Fills the localized delete-confirmation template by replacing its (1), (2) and (3) markers and
  /// stores the result in hfDeleteQuestion for the client. The text boxes, not the customer object,
  /// supply the values, so it has to run after they are filled.
  /// </summary>
  private void FillDeleteQuestion()
  {
    string deleteQuestion = LanguageCollection.getTextForID(lpwebfrontend.Language, 234);

    // With no personal name, (1) disappears and the company name takes (2). Otherwise (1) becomes
    // a space plus the first name, or nothing when that is empty, and (2) becomes the last name.
    if (tbFirstname.Text == "" && tbLastname.Text == "")
    {
      deleteQuestion = deleteQuestion.Replace("(1)", "");
      deleteQuestion = deleteQuestion.Replace("(2)", tbCompanyname.Text);
    }
    else
    {
      if (tbFirstname.Text != "")
        deleteQuestion = deleteQuestion.Replace("(1)", " " + tbFirstname.Text);
      else
        deleteQuestion = deleteQuestion.Replace("(1)", "");

      deleteQuestion = deleteQuestion.Replace("(2)", tbLastname.Text);
    }

    // With a number such as 1234, "(3)" is replaced, so a "((3))" in the template becomes
    // "(1234)". Without a number, the whole "((3))" is removed, parentheses included.
    if (tbCustomerNumber.Text != "")
      deleteQuestion = deleteQuestion.Replace("(3)", tbCustomerNumber.Text);
    else
      deleteQuestion = deleteQuestion.Replace("((3))", "");

    hfDeleteQuestion.Value = deleteQuestion;
  }

  /// <summary>
  /// Builds the grid of activations assigned to the current customer, queries them fresh on every
  /// call, and binds page pageIndex with sortExpression. A new GridViewFrame and column set are
  /// created each time, so every call repeats the full setup.
  /// </summary>
  private void FillGrid(int pageIndex, string sortExpression)
  {
    log.Debug("MngCust.FillGrid called");

    gvfActivations = new GridViewFrame(gvActivations);

    // Configure GridView
    gvfActivations.Grid.AllowPaging = true;

    // The user's GridRowCount sets the rows per page when it is positive; 0 or a negative value
    // falls back to 25.
    if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
      gvfActivations.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
    else
      gvfActivations.Grid.PageSize = 25;

    // Define the field
    DataField df = new DataField("idWASActivation", "idWASActivation", 5, TypeCode.Int32, false, true);
    gvfActivations.DataFields.Add(df);
    df = new DataField("idCustomerInfo", "idCustomerInfo", 5, TypeCode.Int32, false, true);
    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 39), //header
                       "Entrykey", //datafield
                       6, //action
                       TypeCode.String, //datatype
                       true, //leftalign
                       false, //notvisible
                       "", //parentkey
                       "EditKey.aspx", //parenturl
                       false); //isimage

    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 85), "Projectname", 5, TypeCode.String);
    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 46), "ModuleId", 5, TypeCode.String);
    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 64), "Keytype", 5, TypeCode.String);
    // Keytype, IsLocked and MaxTries get their ManipulationData from
    // lpwebfrontend.DataManipulation; the other columns have none.
    df.ManipulationData = lpwebfrontend.DataManipulation.KeyType;
    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 35), "IsLocked", 5, TypeCode.String);

    df.ManipulationData = lpwebfrontend.DataManipulation.IsLocked;
    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 70), "Tries", 5, TypeCode.String);
    gvfActivations.DataFields.Add(df);
    df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 36), "MaxTries", 5, TypeCode.String);
    df.ManipulationData = lpwebfrontend.DataManipulation.MaxTries;
    gvfActivations.DataFields.Add(df);

    // The delete image column points at this page. On a first request Page_Load reads
    // MKWebRF_idWASActivation together with MKWebRF_idCustomerInfo and calls DeleteKey.
    df = new DataField("", "delete", "ManageCustomer.aspx", "pagecontent/img/grid_column/", lpwebfrontend.DataManipulation.DeleteKeyImage);
    gvfActivations.DataFields.Add(df);

    // The constant "1 as [delete]" gives every row a value for the delete column defined above.
    // The customer filter passes through SqlId like the other ids.
    string sqlText = "SELECT *, C.idCustomerInfo, 1 as [delete] FROM tblWASActivation A inner join tblCustomerInfoWASActivation CIA on A.idWASActivation = CIA.idxWASActivation inner join tblCustomerInfo C on C.idCustomerInfo = CIA.idxCustomerInfo where CIA.idxCustomerInfo = " + SqlId(hfCustomerId.Value);

    // The last argument is true only when the requested page differs from the grid's current
    // PageIndex. The first-load call FillGrid(0, "") passes false while the grid is still on page
    // 0.
    sqlData = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(sqlText, "", sortExpression, pageIndex != gvActivations.PageIndex), sqlConn);

    // Prepare DataTable and read in records
    dtActivations = new DataTable("tblWASActivation");
    // Fill opens sqlConn when it is closed and closes it afterwards, so this method needs no
    // finally block.
    sqlData.Fill(dtActivations);

    // Bind data to the GridView control.
    gvfActivations.Grid.DataSource = dtActivations;
    gvfActivations.GenerateColumns();
    // Set after the columns are generated and before DataBind, so the requested page is the one
    // that renders.
    gvfActivations.Grid.PageIndex = pageIndex;
    gvfActivations.Grid.DataBind();

    gvfActivations.Grid.EditRowStyle.CssClass = "Basic_EditItem";
    gvfActivations.Grid.RowStyle.CssClass = "Basic_Item";
    gvfActivations.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
    gvfActivations.Grid.HeaderStyle.CssClass = "Basic_Header";
    gvfActivations.Grid.FooterStyle.CssClass = "Basic_Footer";
    gvfActivations.Grid.PagerStyle.CssClass = "Basic_Pager";
  }

  #endregion

  #region AjaxCalls

  /// <summary>
  /// ReadWrite session access is declared because the session object is handed to
  /// clLookup.PrepareLookup.
  /// </summary>
  [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
  public void PrepareLookup(string field)
  {
    clLookup.PrepareLookup(field, Session, 2);
  }

  /// <summary>
  /// Needs only read access. If "LookupSettings" is missing or is not a clLookup, the as cast
  /// yields null and reading Result throws.
  /// </summary>
  [AjaxMethod(HttpSessionStateRequirement.Read)]
  public string GetLookupResult(string field)
  {
    return (Session["LookupSettings"] as clLookup).Result;
  }

  #endregion

  protected void Page_Load(object sender, EventArgs e)
  {
    CustomerInfos cis = new CustomerInfos();

    // Register the object type.
    AjaxPro.Utility.RegisterTypeForAjax(typeof(ManageCustomer));

    // A missing session entry leaves lpwebfrontend null. The rights check below then throws, and
    // the catch sends the user to the login page.
    lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

    // Initialize labels
    lblError.Visible = false;
    lblInfo.Visible = false;
    lblError.Text = "";

    // validate user
    bool veri = true;

    // A missing Username entry throws on ToString and lands in the generic catch, so it is handled
    // like an empty one: both transfer to Login.aspx.
    try
    {
      // Check if user is logged in
      if (Session["Username"].ToString() == "")
        Server.Transfer("Login.aspx?timeout=true");
      // Check for rights
      else if (lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean == false)
        veri = false;
    }
    catch (System.Threading.ThreadAbortException)
    {
        // Server.Transfer ends the request with ThreadAbortException. Rethrowing it keeps the
        // generic catch from transferring to the login page a second time.
        throw;
    }
    catch (Exception)
    {
      Server.Transfer("Login.aspx?timeout=true");
    }

    log.Info("ManageCustomer.aspx");

    // veri is false only when the user record has CreateKeys set to false.
    if (veri == true)
    {
      Master.Theme = 2;
      Session["ShowLPWASSidebar"] = "true";

      // Reused across all requests of the session, and created once with the AS3 connection string
      // when absent.
      dbp = Session["dbp"] as SJDBProperty;

      if (dbp == null)
      {
        dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
        Session["dbp"] = dbp;
      }

      if (IsPostBack == false)
      {
        // The calling page and its record id are kept in hidden fields, so save and cancel can
        // send the user back after any number of postbacks.
        hfOrigin.Value = Request.Params["origin"];
        hfOriginId.Value = Request.Params["originId"];

        // option=new starts an unsaved customer with id "-1" and hides the delete actions.
        if (Request.Params["option"] == "new")
        {
          // Disable delete customer and key-delete
          imgDelete.Visible = false;
          lbDelete.Visible = false;

          hfCustomerId.Value = "-1";
          customer = new CustomerInfo();
          customer.initObject(new CustomerInfos());
        }
        else
        {
          imgDelete.Visible = true;
          lbDelete.Visible = true;

          // With no MKWebRF_idCustomerInfo parameter, SqlId turns the id into 0 for the query
          // below.
          hfCustomerId.Value = Request.Params["MKWebRF_idCustomerInfo"];

          // Get Data from db
          log.Debug("Load customer information.");
          try
          {
            dbp.open("", "");

            // Exactly one row is accepted. Zero rows, several rows, a failed read or an exception
            // all show the same error text and leave customer unassigned.
            if (cis.readCollFromDB(dbp, "select * from tblCustomerInfo where idCustomerInfo = " + SqlId(hfCustomerId.Value)) == true)
              if (cis.Count == 1)
                customer = cis[0] as CustomerInfo;
              else
              {
                log.Error("No customer information read.");
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 405);
                lblError.Visible = true;
              }
            else
            {
              log.Error("Error while reading customer information.");
              lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 405);
              lblError.Visible = true;
            }
          }
          catch (Exception ex)
          {
            log.Error("ManageCustomer.Page_Load causes an exception: ", ex);
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 405);
            lblError.Visible = true;
          }
          finally
          {
            if (dbp.Open == true)
              dbp.close();
          }

          // Check if we need to delete a key
          string keyId = Request.Params["MKWebRF_idWASActivation"];
          // A key id in the same request removes that key from this customer before the grid is
          // filled, so the grid below no longer lists it.
          if (keyId != null && keyId != "")
            DeleteKey(keyId);
        }

        // Stored even for a new customer, under "customer-1", so postbacks can restore it.
        Session["customer" + hfCustomerId.Value] = customer;

        // PI is the page index of the customer list to return to after a delete or a cancel.
        hfPageCount.Value = Request.Params["PI"];

        // FillCombos must run before FillTextBoxes, because FillTextBoxes selects items in the
        // lists it fills.
        FillLabels();
        FillCombos();
        FillTextBoxes();
        FillGrid(0, "");
      }
      else
      {
        // The hidden customer id picks the session entry; after a new customer is saved, it names
        // the stored id.
        customer = Session["customer" + hfCustomerId.Value] as CustomerInfo;

        // Cleared before the delete, so a failed delete is not run again on the next postback.
        if (hfDoDelete.Value == "true")
        {
          hfDoDelete.Value = "";
          DeleteCustomer();
        }

        // A non-empty tbKey means a key was submitted on this postback.
        if (tbKey.Value != "")
          AddKey();

        // Rebinds on every postback so that added or removed keys show. A paging or sorting event,
        // which runs after Page_Load, calls FillGrid again with its own page and sort.
        FillGrid(0, "");
      }
    }
    else
    {
      // Go back to tools-site with access-denied
      log.Debug("Access Denied!");
      // Users whose record has CreateKeys false are sent to Tools.aspx with access=denied.
      Server.Transfer("Tools.aspx?access=denied");
    }
  }

  // Page-Navigation-Events ////////////////////////////////////////////////

  protected void lbSave_Click(object sender, EventArgs e)
  {
    // Runs after Page_Load has restored the customer from session, and SaveCustomer writes the
    // form into that object.
    log.Debug("MngCust.Save called");

    SaveCustomer();
  }

  protected void lbCancel_Click(object sender, EventArgs e)
  {
    log.Debug("MngCust.Cancel called");

    // Check if we came from the CreateSerialnumber-Site/CreateAdditionalKey/AddKey
    switch (hfOrigin.Value)
    {
      // Besides the four origins that SaveCustomer also returns to, cancel handles er, ek and lv,
      // which pass hfOriginId back so the caller reopens its record. Any other origin returns to
      // the customer list at page PI.
      case "cs":
        Response.Redirect("CreateSerialnumber.aspx");
        break;
      case "ca":
        Response.Redirect("CreateAdditionalKey.aspx");
        break;
      case "ar":
        Response.Redirect("AddActivationRequest.aspx");
        break;
      case "ak":
        Response.Redirect("AddKey.aspx");
        break;
      case "er":
        Response.Redirect("EditActivationRequest.aspx?MKWebRF_idWASRequest=" + hfOriginId.Value + "&PI=" + hfPageCount.Value);
        break;
      case "ek":
        Response.Redirect("EditKey.aspx?MKWebRF_idWASActivation=" + hfOriginId.Value + "&PI=" + hfPageCount.Value);
        break;
      case "lv":
        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfOriginId.Value);
        break;
      default:
        Response.Redirect("ManageCustomers.aspx?PI=" + hfPageCount.Value);
        break;
    }
  }

  protected void lbDelete_Click(object sender, EventArgs e)
  {
    log.Debug("MngCust.Delete called");
  }

  protected void lbLogout_Click(object sender, EventArgs e)
  {
    log.Debug("MngCust.Logout called");

    // Abandoning the session also drops dbp, the frontend object and every "customer" entry kept
    // for this page.
    Session.Abandon();
    Server.Transfer("Login.aspx");
  }

  // GridView-Navigation-Events /////////////////////////////////////////////

  protected void gvActivations_PageIndexChanging(object sender, GridViewPageEventArgs e)
  {
    // Page changes bind with the last sort expression. Sorting always returns to the first page.
    FillGrid(e.NewPageIndex, ViewState["SortExpression"] as string ?? "");
  }

  protected void gvActivations_Sorting(object sender, GridViewSortEventArgs e)
  {
    // Kept in view state so that a later page change rebinds with the same order.
    ViewState["SortExpression"] = e.SortExpression;
    FillGrid(0, e.SortExpression);
  }

}
