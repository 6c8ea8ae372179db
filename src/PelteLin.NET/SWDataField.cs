/*
 * Holds one typed value of a record field together with a snapshot of it, and converts between the
 * stored form and strings, integers, doubles, dates and booleans. The field's metadata comes from
 * collection.MyDefs at the field's index: datatype, name, kind, function type, null rule, size and
 * coded flag. Every accessor switches on that datatype to pick which of four slots (string, int,
 * double, date) holds the value. readFromRecord fills the value and its snapshot from an
 * SqlDataReader row, and it can fold successive rows together. The put methods change only the
 * current value; Changed compares it with the snapshot, resetDataToOrg and setOrgData copy between
 * the two, and getQueryString renders the current value as an SQL literal.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using log4net;

namespace PelteLin.NET
{
  /// <summary>
  /// Each instance is bound to one index of an SWDataFields collection; in this class the index is
  /// assigned only by the constructor.
  /// </summary>
  public class SWDataField
  {
    /// <summary>
    /// Position of this field's definition in collection.MyDefs; every metadata lookup and datatype
    /// switch below goes through it.
    /// </summary>
    public virtual int Index
    {
      get
      {
        return fIndex;
      }
			
    }
    /// <summary>
    /// Reads through _getAsString and returns an empty string when the null flag is set, so a null
    /// integer reads as "" rather than "0". Setting goes through putAsString, which can clear the
    /// null flag but never set it.
    /// </summary>
    public virtual string AsString
    {
      get
      {

        string sVal = _getAsString();
        if (fIsNull)
        {
          sVal = "";
        }
        return sVal;
      }
      set
      {
        putAsString(value);
      }
    }
    /// <summary>
    /// Renders the snapshot values taken at read or setOrgData time, for logging. Dates use the "r"
    /// pattern here, unlike the yyyy-MM-dd form used for the current value, and a zero-tick date
    /// renders as empty.
    /// </summary>
    public virtual string OrgValToLog
    {
      get
      {
        string t = "";

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_SMALLINT: 
          case DATATYPE_INTEGER: 
          case DATATYPE_TINYINT: 
          case DATATYPE_BIGINT: 
            t = System.Convert.ToString(fIntValueOrg);
            break;
          case DATATYPE_BOOLEAN: 
            if (fIntValueOrg != 0)
            {
              t = "true";
            }
            else
            {
              t = "false";
            }
            break;
          case DATATYPE_SINGLE: 
          case DATATYPE_DOUBLE: 
          case DATATYPE_NUMERIC: 
            t = fDoubleValueOrg.ToString();
            break;
          case DATATYPE_TIMESTAMP: 
          case DATATYPE_DATE: 
          case DATATYPE_TIME: 
            if ((fDateValueOrg.Equals(null)) || (fDateValueOrg.Ticks == 0))
            {
              t = "";
            }
            else
            {
              t = fDateValueOrg.ToString("r");
            }
            break;
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 
            t = fStringValueOrg;
            break;
          case DATATYPE_LONGVARCHAR: 
            t = fStringValueOrg;
            break;
          default: 
            throw new PelteLinException("getOrgAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
        // A null string with the null flag clear is marked "!<NULL>!", so a log can tell it from a
        // database NULL. The next check marks a database NULL as "<NULL>", and that marker takes
        // precedence.
        if (t == null)
        {
          t = "!<NULL>!";
        }
        if (fIsNullOrg)
        {
          t = "<NULL>";
        }
        return t;
      }
    }
    /// <summary>
    /// Uses the same markers as OrgValToLog but for the current value; a set null flag wins over
    /// any value text.
    /// </summary>
    public virtual string ValToLog
    {
      get
      {
        string t = _getAsString();
        if (t == null)
        {
          t = "!<NULL>!";
        }
        if (fIsNull)
        {
          t = "<NULL>";
        }
        return t;
      }
			
    }
    /// <summary>
    /// Converts whichever slot the datatype uses to an int. Doubles are truncated toward zero, so
    /// 3.9 gives 3 and -3.9 gives -3. Strings are parsed with Int32.Parse and fall back to 0 on any
    /// parse failure, so "12" gives 12 and "12.5" gives 0. A set null flag forces 0 whatever the
    /// slot holds, and unsupported datatypes throw PelteLinException.
    /// </summary>
    public virtual int AsInteger
    {
      get
      {

        int lVal = 0;

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_SMALLINT: 
          case DATATYPE_INTEGER: 
          case DATATYPE_TINYINT: 
          case DATATYPE_BIGINT: 
            lVal = fIntValue;
            break;
          case DATATYPE_BOOLEAN: 
            lVal = fIntValue;
            break;
          case DATATYPE_SINGLE: 
          case DATATYPE_DOUBLE: 
          case DATATYPE_NUMERIC: 
            lVal = (int) fDoubleValue;
            break;
          case DATATYPE_TIMESTAMP: 
          case DATATYPE_DATE: 
          case DATATYPE_TIME: 
            if (!fDateValue.Equals(null))
            {
              lVal = (int) fDateValue.Ticks;
            }
            else
            {
              lVal = 0;
            }
            break;
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 
            try
            {
              lVal = System.Int32.Parse(fStringValue);
            }
            catch 
            {
              lVal = 0;
            }
            break;
          case DATATYPE_LONGVARCHAR: 
            try
            {
              lVal = System.Int32.Parse(fStringValue);
            }
            catch 
            {
              lVal = 0;
            }
            break;
          default: 

            throw new PelteLinException("getAsInteger: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
        if (fIsNull)
        {
          lVal = 0;
        }
        return lVal;
      }
      set
      {
        putAsInteger(value);
      }
    }
    /// <summary>
    /// Mirrors AsInteger but yields a double. Integer and boolean slots convert exactly, strings go
    /// through Double.Parse with the current culture and yield 0 on failure, and date types yield
    /// the raw tick count. A null field gives 0.
    /// </summary>
    public virtual double AsDouble
    {
      get
      {

        double fVal = 0;

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_SMALLINT: 
          case DATATYPE_INTEGER: 
          case DATATYPE_TINYINT: 
          case DATATYPE_BIGINT: 
            fVal = fIntValue;
            break;
          case DATATYPE_BOOLEAN: 
            fVal = fIntValue;
            break;
          case DATATYPE_SINGLE: 
          case DATATYPE_DOUBLE: 
          case DATATYPE_NUMERIC: 
            fVal = fDoubleValue;
            break;
          case DATATYPE_TIMESTAMP: 
          case DATATYPE_DATE: 
          case DATATYPE_TIME: 
            if (!fDateValue.Equals(null))
            {
              fVal = fDateValue.Ticks;
            }
            else
            {
              fVal = 0;
            }
            break;
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 
            try
            {
              fVal = System.Double.Parse(fStringValue);
            }
            catch 
            {
              fVal = 0;
            }
            break;
          case DATATYPE_LONGVARCHAR: 
            try
            {
              fVal = System.Double.Parse(fStringValue);
            }
            catch 
            {
              fVal = 0;
            }
            break;
          default: 

            throw new PelteLinException("getAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
        if (fIsNull)
        {
          fVal = 0;
        }
        return fVal;
      }
      set
      {
        putAsDouble(value);
      }
    }
    /// <summary>
    /// Only string and date datatypes are accepted; numeric and boolean fields throw. A null field
    /// or an unparsable string gives DateTime(0), the zero-tick value that the string and SQL code
    /// treat as empty.
    /// </summary>
    public virtual System.DateTime AsDate
    {
      get
      {
				
        System.DateTime dtVal = new System.DateTime(0);

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 
          case DATATYPE_LONGVARCHAR: 
            try
            {
              int c = 0;
              // The parse runs inside a counted loop. Success breaks out at once, a first failure
              // loops for a second attempt, and a second failure settles on DateTime(0).
              while (true)
              {
                c++;
                try
                {
                  // German culture fixes day-before-month order for numeric dates.
                  // NoCurrentDateDefault gives a time-only string the minimum date instead of
                  // today's date.
                  IFormatProvider culture = new CultureInfo("de-DE", true);
                  dtVal = System.DateTime.Parse(fStringValue, culture, DateTimeStyles.NoCurrentDateDefault);
                  break;
                }
                catch 
                {
                  if (c > 1)
                  {
                    dtVal = new System.DateTime(0);
                    break;
                  }
                }
              }
            }
            catch 
            {
              dtVal = new System.DateTime(0);
            }
            break;
          case DATATYPE_TIMESTAMP: 
          case DATATYPE_DATE: 
          case DATATYPE_TIME: 
            dtVal = fDateValue;
            break;
          default: 

            throw new PelteLinException("getAsDate: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
        if (fIsNull)
        {
          dtVal = new System.DateTime(0);
        }
        return dtVal;
      }
      set
      {
        putAsDate(value);
      }
    }
    /// <summary>
    /// Numeric slots are true when non-zero. For strings the value is trimmed and compared
    /// case-insensitively against true, t, j, ja, wahr and 1; any other text reads as false. Date
    /// types throw, and a null field forces false.
    /// </summary>
    public virtual bool AsBoolean
    {
      get
      {

        bool bVal = false;

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_SMALLINT: 
          case DATATYPE_INTEGER: 
          case DATATYPE_TINYINT: 
          case DATATYPE_BIGINT: 
          case DATATYPE_BOOLEAN: 
            if (fIntValue != 0)
            {
              bVal = true;
            }
            else
            {
              bVal = false;
            }
            break;
          case DATATYPE_SINGLE: 
          case DATATYPE_DOUBLE: 
          case DATATYPE_NUMERIC: 
            if (fDoubleValue != 0)
            {
              bVal = true;
            }
            else
            {
              bVal = false;
            }
            break;
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 
            if ((fStringValue.Trim().ToUpper().Equals("true".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("t".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("j".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("ja".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("wahr".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("1".ToUpper())))
            {
              bVal = true;
            }
            else
            {
              bVal = false;
            }
            break;
          case DATATYPE_LONGVARCHAR: 
            if ((fStringValue.Trim().ToUpper().Equals("true".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("t".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("j".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("ja".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("wahr".ToUpper())) || (fStringValue.Trim().ToUpper().Equals("1".ToUpper())))
            {
              bVal = true;
            }
            else
            {
              bVal = false;
            }
            break;
          default: 

            throw new PelteLinException("getAsBoolean: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
        if (fIsNull)
        {
          bVal = false;
        }
        return bVal;
      }
      set
      {
        putAsBoolean(value);
      }
    }
    /// <summary>
    /// This and the following FromDef properties re-read collection.MyDefs[Index] on every access;
    /// nothing from the definition is cached in the field.
    /// </summary>
    public virtual string FieldnameFromDef
    {
      get
      {
        return collection.MyDefs[Index].Fieldname;
      }
			
    }
    public virtual int FieldtypeFromDef
    {
      get
      {
        return collection.MyDefs[Index].Fieldtype;
      }
			
    }
    public virtual int DatatypeFromDef
    {
      get
      {
        return collection.MyDefs[Index].Datatype;
      }
			
    }
    public virtual int OrderFromDef
    {
      get
      {
        return collection.MyDefs[Index].Order;
      }
			
    }
    public virtual bool ReadLockedFromDef
    {
      get
      {
        return collection.MyDefs[Index].ReadLocked;
      }
			
    }
    public virtual bool WriteLockedFromDef
    {
      get
      {
        return collection.MyDefs[Index].WriteLocked;
      }
			
    }
    public virtual bool AllowedNULLFromDef
    {
      get
      {
        return collection.MyDefs[Index].AllowedNULL;
      }
			
    }
    public virtual bool CodedFromDef
    {
      get
      {
        return collection.MyDefs[Index].Coded;
      }
			
    }
    public virtual int FktTypeFromDef
    {
      get
      {
        return collection.MyDefs[Index].FktType;
      }
			
    }
    /// <summary>
    /// Setting this changes only the current null flag. The snapshot flag used by Changed and
    /// OrgValToLog stays as it was until setOrgData runs.
    /// </summary>
    public virtual bool Null
    {
      get
      {
        return fIsNull;
      }
      set
      {
        fIsNull = value;
      }
    }
    /// <summary>
    /// First compares the current slot with its snapshot for the datatype, then lets the null flags
    /// decide. Both null means unchanged even if the slots differ, and a flipped flag means changed
    /// even if the slots match. An integer read as NULL (slot 0) and then given putAsInteger(0,
    /// false) reports changed, because only the flag moved.
    /// </summary>
    public virtual bool Changed
    {
      get
      {

        bool retValue = false;

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_SMALLINT: 
          case DATATYPE_INTEGER: 
          case DATATYPE_TINYINT: 
          case DATATYPE_BIGINT: 
          case DATATYPE_BOOLEAN: 
            if (fIntValue != fIntValueOrg)
            {
              retValue = true;
            }
            else
            {
              retValue = false;
            }
            break;
          case DATATYPE_SINGLE: 
          case DATATYPE_DOUBLE: 
          case DATATYPE_NUMERIC: 
            if (fDoubleValue != fDoubleValueOrg)
            {
              retValue = true;
            }
            else
            {
              retValue = false;
            }
            break;
          case DATATYPE_TIMESTAMP: 
          case DATATYPE_DATE: 
          case DATATYPE_TIME: 
            if (!fDateValue.Equals(null) && !fDateValueOrg.Equals(null))
            {
              if (fDateValue.Ticks == fDateValueOrg.Ticks)
              {
                retValue = false;
              }
              else
              {
                retValue = true;
              }
            }
            else if (fDateValue.Equals(null) && fDateValueOrg.Equals(null))
            {
              retValue = false;
            }
            else
            {
              retValue = true;
            }
            break;
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 
            // A null slot on only one side counts as a change, and two null slots count as equal.
            // Equals here is ordinal and case-sensitive, so "abc" against "ABC" is a change.
            if (fStringValue != null && fStringValueOrg != null)
            {
              if (!fStringValue.Equals(fStringValueOrg))
              {
                retValue = true;
              }
              else
              {
                retValue = false;
              }
            }
            else if (fStringValue != null || fStringValueOrg != null)
            {
              retValue = true;
            }
            else
            {
              retValue = false;
            }
            break;
          case DATATYPE_LONGVARCHAR: 
            if (fStringValue != null && fStringValueOrg != null)
            {
              if (!fStringValue.Equals(fStringValueOrg))
              {
                retValue = true;
              }
              else
              {
                retValue = false;
              }
            }
            else if (fStringValue != null || fStringValueOrg != null)
            {
              retValue = true;
            }
            else
            {
              retValue = false;
            }
            break;
          default: 

            throw new PelteLinException("isChanged: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
        if (fIsNull && fIsNullOrg)
        {
          retValue = false;
        }
        else if (fIsNull != fIsNullOrg)
        {
          retValue = true;
        }
        return retValue;
      }
			
    }

    /// <summary>
    /// Datatype codes compared with MyDefs[Index].Datatype. A code not listed here makes each
    /// datatype switch fall to a branch that throws PelteLinException.
    /// </summary>
    private const int DATATYPE_SMALLINT = 2;
    private const int DATATYPE_INTEGER = 3;
    private const int DATATYPE_SINGLE = 4;
    private const int DATATYPE_DOUBLE = 5;
    private const int DATATYPE_BOOLEAN = 11;
    private const int DATATYPE_TINYINT = 16;
    private const int DATATYPE_BIGINT = 20;
    private const int DATATYPE_CHAR = 129;
    private const int DATATYPE_NUMERIC = 131;
    private const int DATATYPE_DATE = 133;
    private const int DATATYPE_TIME = 134;
    private const int DATATYPE_TIMESTAMP = 135;
    private const int DATATYPE_VARCHAR = 200;
    private const int DATATYPE_LONGVARCHAR = 201;

    /// <summary>
    /// readFromRecord loads a field only when its kind equals one of these four values; any other
    /// value, for example 3, leaves the field untouched. FIELDKIND_OPTIONAL also skips the field
    /// when the reader has no such column.
    /// </summary>
    private const int FIELDKIND_COLUMN = 1;
    private const int FIELDKIND_FUNCTION = 2;
    private const int FIELDKIND_EXPRESSION = 4;
    private const int FIELDKIND_OPTIONAL = 32;

    /// <summary>
    /// Function types from MyDefs[Index].FktType. They control how readFromRecord combines a newly
    /// read row value with the value already held; FKT_NONE replaces it.
    /// </summary>
    private const int FKT_NONE = 0;
    private const int FKT_MAXVALUE = 1;
    private const int FKT_PLUS = 2;
    private const int FKT_MINUS = 3;
    private const int FKT_MULTI = 4;
    private const int FKT_DIV = 5;

    /// <summary>
    /// Owning collection whose MyDefs supplies this field's metadata. It must be set before init
    /// runs, because init and every accessor dereference it.
    /// </summary>
    private SWDataFields collection = null;
    private int fIndex = - 1;
    private bool fWriteLocked = false;

    /// <summary>
    /// Current value slots. Only the slot matching the datatype is meaningful; the others keep
    /// their defaults. fIsNull starts true, so a new field reads as null until a read or a
    /// non-default put clears the flag.
    /// </summary>
    private System.String fStringValue = "";
    private int fIntValue = 0;
    private double fDoubleValue = 0;
    private System.DateTime fDateValue;
    private bool fIsNull = true;
		
    /// <summary>
    /// Snapshot of the current slots. readFromRecord and setOrgData take it, resetDataToOrg
    /// restores it, and Changed and OrgValToLog read it.
    /// </summary>
    private System.String fStringValueOrg = "";
    private int fIntValueOrg = 0;
    private double fDoubleValueOrg = 0;
    private System.DateTime fDateValueOrg;
    private bool fIsNullOrg = true;
		
    /// <summary>
    /// The assignments come before init because init looks up the datatype through collection and
    /// Index.
    /// </summary>
    public SWDataField(SWDataFields coll, int theIndex)
    {
      InitBlock();
      collection = coll;
      fIndex = theIndex;
      init();
    }
    /// <summary>
    /// Puts both date slots at zero ticks before init runs, so every field, including a non-date
    /// one, starts with the date that the string and SQL code treat as empty.
    /// </summary>
    private void  InitBlock()
    {
      fDateValue = new System.DateTime(0);
      fDateValueOrg = new System.DateTime(0);
    }
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Resets only the current and snapshot slots of the field's datatype, to zero, zero ticks or
    /// an empty string. The null flags and the other slots are left unchanged, and an unknown
    /// datatype throws. Calling it again restarts any accumulation that readFromRecord does across
    /// rows.
    /// </summary>
    public virtual void  init()
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
          fIntValue = 0;
          fIntValueOrg = 0;
          break;
        case DATATYPE_BOOLEAN: 
          fIntValue = 0;
          fIntValueOrg = 0;
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          fDoubleValue = 0;
          fDoubleValueOrg = 0;
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          fDateValue = new System.DateTime(0);
          fDateValueOrg = new System.DateTime(0);
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
          fStringValue = "";
          fStringValueOrg = "";
          break;
        case DATATYPE_LONGVARCHAR: 
          fStringValue = "";
          fStringValueOrg = "";
          break;
        default: 

          throw new PelteLinException("init: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
    }

    /// <summary>
    /// Scans the reader's schema table for a ColumnName equal to sName, ignoring case. Any
    /// exception while reading the schema is logged and reported as not found, which makes
    /// readFromRecord skip an optional field.
    /// </summary>
    private bool existsFieldInDS(System.String sName, SqlDataReader ds)
    {
      bool retValue = false;

      try
      {
        System.Data.DataTable schema = ds.GetSchemaTable();

        for (int i = 0; i < schema.Rows.Count; i++)
        {
          if (System.Convert.ToString(schema.Rows[i]["ColumnName"]).ToUpper().Equals(sName.ToUpper()))
          {
            retValue = true;
            break;
          }
        }
      }
      catch (System.Exception e)
      {
        log.Error("Error in SWDataField::existsFieldInDS:" + e.Message, e);
      }
      return retValue;
    }
    /// <summary>
    /// Loads this field from the reader's current row into both the current slot and the snapshot,
    /// so Changed is false right after a read. Read-locked fields are skipped with a warning,
    /// optional fields are skipped when the column is missing, and other kinds are skipped
    /// silently. The return value is true in every one of these cases. Because FktType can fold the
    /// row into the held value, calling this once per row accumulates across the result rows.
    /// </summary>
    public virtual bool readFromRecord(SqlDataReader ds)
    {
      bool retValue = true;
      try
      {
        switch ((collection.MyDefs[Index].Fieldtype))
        {
          case FIELDKIND_COLUMN: 
          case FIELDKIND_FUNCTION: 
          case FIELDKIND_EXPRESSION: 
          case FIELDKIND_OPTIONAL: 
					
            // The lock is checked before anything is read, so a locked field keeps its earlier
            // values and null flags.
            if (!(collection.MyDefs[Index].ReadLocked))
            {
              System.Boolean exists = true;
              if (collection.MyDefs[Index].Fieldtype == FIELDKIND_OPTIONAL)
              {
                exists = existsFieldInDS(collection.MyDefs[Index].Fieldname, ds);
              }
              if (exists)
              {
                // The null flag comes from the column ordinal found by name, and both the current
                // and the snapshot flag take it; the value itself is read by name below.
                fIsNull = ds.IsDBNull(getIndexOfField(ds, collection.MyDefs[Index].Fieldname));
                fIsNullOrg = fIsNull;
                System.String sVal;
                System.Int32 lVal;
                System.Boolean bVal;
                double fVal;
                System.DateTime dtVal;

                switch (collection.MyDefs[Index].Datatype)
                {
                  case DATATYPE_SMALLINT: 
                  case DATATYPE_INTEGER: 
                  case DATATYPE_TINYINT: 
                  case DATATYPE_BIGINT: 
								
                    // A NULL column contributes 0. With FKT_PLUS a NULL row leaves a running sum
                    // unchanged, while with FKT_MULTI it sets the product to 0.
                    if (!fIsNull)
                    {
                      lVal = System.Convert.ToInt32(ds[collection.MyDefs[Index].Fieldname]);
                    }
                    else
                    {
                      lVal = 0;
                    }
								
                    // FktType folds this row into the value already held instead of replacing it.
                    // With FKT_PLUS, three rows holding 2, 5 and 4 leave fIntValue at 11. With
                    // FKT_MAXVALUE the value is raised to the row value whenever that is larger.
                    switch (collection.MyDefs[Index].FktType)
                    {
                      case FKT_NONE: 
                        fIntValue = lVal;
                        break;
                      case FKT_MAXVALUE: 
                        if (lVal > fIntValue)
                          fIntValue = lVal;
                        break;
                      case FKT_MULTI: 
                        fIntValue *= lVal;
                        break;
                      case FKT_DIV: 
                        // A zero divisor sets the value to 0 and only logs; no exception is
                        // raised. Holding 10 and reading 0 leaves 0, while reading 5 leaves 2 by
                        // integer division.
                        if (lVal == 0)
                        {
                          fIntValue = 0;
                          log.Error("Division by Zero! Not raised.");
                        }
                        else
                        {
                          fIntValue /= lVal;
                        }
                        break;
                      case FKT_PLUS: 
                        fIntValue += lVal;
                        break;
                      case FKT_MINUS: 
                        fIntValue -= lVal;
                        break;
                      default: 
                        break;
                    }
                    fIntValueOrg = fIntValue;

                    break;
                  case DATATYPE_BOOLEAN: 
								
                    if (!fIsNull)
                    {
                      bVal = System.Convert.ToBoolean(ds[collection.MyDefs[Index].Fieldname]);
                    }
                    else
                    {
                      bVal = false;
                    }
								
                    // Booleans combine with the previously held 0/1 value. FKT_PLUS acts as OR,
                    // FKT_MULTI as AND and FKT_DIV as exclusive OR, FKT_MAXVALUE keeps the held
                    // value and ignores the row, and FKT_NONE or FKT_MINUS take the row value.
                    // With 1 held and a false row, the result is 1 under PLUS, 0 under MULTI and 1
                    // under DIV.
                    switch (collection.MyDefs[Index].FktType)
                    {
                      case FKT_NONE: 
                        break;
                      case FKT_MAXVALUE: 
                        bVal = (fIntValue == 1);
                        break;
                      case FKT_MULTI: 
                        bVal = ((fIntValue == 1) == false)?false:bVal;
                        break;
                      case FKT_DIV: 
                        bVal = !(((fIntValue == 1) == bVal));
                        break;
                      case FKT_PLUS: 
                        bVal = (fIntValue == 1)?true:bVal;
                        break;
                      case FKT_MINUS: 
                        break;
                      default: 
                        break;
                    }
                    // The result is stored as 1 or 0 in the integer slot, which every boolean
                    // accessor reads.
                    if (bVal)
                      fIntValue = 1;
                    else
                      fIntValue = 0;
                    fIntValueOrg = fIntValue;

                    break;
                  case DATATYPE_SINGLE: 
                  case DATATYPE_DOUBLE: 
                  case DATATYPE_NUMERIC: 
								
                    if (!fIsNull)
                    {
                      fVal = System.Convert.ToDouble(ds[collection.MyDefs[Index].Fieldname]);
                    }
                    else
                    {
                      fVal = 0;
                    }
								
                    // For floating types FKT_MAXVALUE leaves the held value as it is. The other
                    // functions behave as they do for integers, including the zero-divisor rule.
                    switch (collection.MyDefs[Index].FktType)
                    {
                      case FKT_NONE: 
                        fDoubleValue = fVal;
                        break;
                      case FKT_MAXVALUE: 
                        break;
                      case FKT_MULTI: 
                        fDoubleValue *= fVal;
                        break;
                      case FKT_DIV: 
                        if (fVal == 0)
                        {
                          fDoubleValue = 0;
                          log.Error("Division by Zero! Not raised.");
                        }
                        else
                        {
                          fDoubleValue /= fVal;
                        }
                        break;
                      case FKT_PLUS: 
                        fDoubleValue += fVal;
                        break;
                      case FKT_MINUS: 
                        fDoubleValue -= fVal;
                        break;
                      default: 
                        break;
                    }
                    fDoubleValueOrg = fDoubleValue;

                    break;
                  case DATATYPE_TIMESTAMP: 
                  case DATATYPE_DATE: 
                  case DATATYPE_TIME: 
							
                    if (!fIsNull)
                    {
                      dtVal = System.Convert.ToDateTime(ds[collection.MyDefs[Index].Fieldname]);
                    }
                    else
                    {
                      // A NULL date column yields a fixed placeholder date rather than zero ticks,
                      // and under FKT_NONE that date lands in the slot. AsDate and AsString still
                      // return DateTime(0) and "" because fIsNull is set.
                      dtVal = new System.DateTime(1899, 12, 30);
                    }
								
                    // Dates take the row value only under FKT_NONE; every other function type
                    // keeps the date already held.
                    switch (collection.MyDefs[Index].FktType)
                    {
                      case FKT_NONE: 
                        fDateValue = dtVal;
                        break;
                      case FKT_MAXVALUE: 
                        break;
                      case FKT_MULTI: 
                        break;
                      case FKT_DIV: 
                        break;
                      case FKT_PLUS: 
                        break;
                      case FKT_MINUS: 
                        break;
                      default: 
                        break;
                    }
                    fDateValueOrg = fDateValue;

                    break;
                  case DATATYPE_CHAR: 
                  case DATATYPE_VARCHAR: 
                    {
                      if (!fIsNull)
                      {
                        sVal = System.Convert.ToString(ds[collection.MyDefs[Index].Fieldname]);
                      }
                      else
                      {
                        sVal = "";
                      }
									
                      // Coded columns pass through SWUtil.unscrambleText here, and getQueryString
                      // applies SWUtil.scrambleText on the way back. Surrounding whitespace is
                      // then trimmed, so a CHAR value padded to its column width comes back
                      // without the padding.
                      if (collection.MyDefs[Index].Coded)
                      {
                        sVal = SWUtil.unscrambleText(sVal);
                      }
                      if (sVal != null)
                        sVal = sVal.Trim();

                      // Strings replace the held text under FKT_NONE and are appended under
                      // FKT_PLUS, so rows "ab" and "cd" give "abcd". Other functions keep the held
                      // text.
                      switch (collection.MyDefs[Index].FktType)
                      {
                        case FKT_NONE: 
                          fStringValue = sVal;
                          break;
                        case FKT_MAXVALUE: 
                          break;
                        case FKT_MULTI: 
                          break;
                        case FKT_DIV: 
                          break;
                        case FKT_PLUS: 
                          fStringValue += sVal;
                          break;
                        case FKT_MINUS: 
                          break;
                        default: 
                          break;
                      }
                      fStringValueOrg = fStringValue;
                    }
                    break;
                  case DATATYPE_LONGVARCHAR: 
                    {
                      if (!fIsNull)
                      {
                        sVal = System.Convert.ToString(ds[collection.MyDefs[Index].Fieldname]);
                      }
                      else
                      {
                        sVal = "";
                      }
									
                      // Long text follows the same unscramble, trim and fold steps as CHAR and
                      // VARCHAR.
                      if (collection.MyDefs[Index].Coded)
                      {
                        sVal = SWUtil.unscrambleText(sVal);
                      }
                      if (sVal != null)
                        sVal = sVal.Trim();

                      switch (collection.MyDefs[Index].FktType)
                      {
                        case FKT_NONE: 
                          fStringValue = sVal;
                          break;
                        case FKT_MAXVALUE: 
                          break;
                        case FKT_MULTI: 
                          break;
                        case FKT_DIV: 
                          break;
                        case FKT_PLUS: 
                          fStringValue += sVal;
                          break;
                        case FKT_MINUS: 
                          break;
                        default: 
                          break;
                      }
                      fStringValueOrg = fStringValue;
                    }
                    break;
                  default: 
                    throw new PelteLinException("readFromRecord: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }
              }
            }
            else
            {
              log.Warn("Field " + collection.MyDefs[Index].Fieldname + " is read locked.");
            }
            break;
        }
      }
      catch (System.Exception e)
      {
        // Any failure, including an unsupported datatype, is logged with the field name and then
        // passed on to the caller.
        log.Error("SWDataField.readFromRecord(field " + collection.MyDefs[Index].Fieldname + ") error. Escalating...");
        throw e;
      }
      return retValue;
    }

		
    /// <summary>
    /// Builds the SQL literal for the current value, to be placed into statement text. dbp supplies
    /// the database-specific syntax for booleans, doubles and timestamps, and integers use plain
    /// ToString. When the null flag is set but the field does not allow NULL, the code falls
    /// through and renders the slot value, for example 0 for an integer.
    /// </summary>
    public virtual System.String getQueryString(SJDBProperty dbp)
    {
      string retValue = "";

      // If null and NULL allowed, return NULL
      if (fIsNull && collection.MyDefs[Index].AllowedNULL)
      {
        retValue = "NULL";
      }
      else
      {

        switch (collection.MyDefs[Index].Datatype)
        {
          case DATATYPE_SMALLINT: 
          case DATATYPE_INTEGER: 
          case DATATYPE_TINYINT: 
          case DATATYPE_BIGINT: 
            retValue = fIntValue.ToString();
            break;
          case DATATYPE_BOOLEAN: 
            // The boolean comes from the integer slot, with any non-zero value counting as true.
            retValue = dbp.getSQLBoolean(fIntValue != 0);
            break;
          case DATATYPE_SINGLE: 
          case DATATYPE_DOUBLE: 
          case DATATYPE_NUMERIC: 
            retValue = dbp.getSQLDouble(fDoubleValue);
            break;
          case DATATYPE_TIMESTAMP: 
          case DATATYPE_DATE: 
          case DATATYPE_TIME: 
            if (fDateValue.Equals(null))
            {
              if (collection.MyDefs[Index].AllowedNULL)
              {
                retValue = "NULL";
              }
              else
              {
                retValue = dbp.getSQLTimestamp(new System.DateTime(0));
              }
            }
            else
            {
              // Zero ticks counts as empty: it becomes NULL when the field allows it, and
              // otherwise it is passed to getSQLTimestamp unchanged.
              if ((fDateValue.Ticks == 0) && collection.MyDefs[Index].AllowedNULL)
              {
                retValue = "NULL";
              }
              else
              {
                retValue = dbp.getSQLTimestamp(fDateValue);
              }
            }
            break;
          case DATATYPE_CHAR: 
          case DATATYPE_VARCHAR: 

            if (fStringValue == null)
            {
              if (collection.MyDefs[Index].AllowedNULL)
              {
                retValue = "NULL";
              }
              else
              {
                retValue = "";
              }
            }
            else
            {
              // An empty string becomes NULL when the field allows it. Otherwise the text is
              // either scrambled for coded fields or cut to Fieldsize, never both. With Fieldsize
              // 3, "abcdef" becomes 'abc'; a Fieldsize of 0 or less means no limit.
              if (fStringValue.Equals("") && collection.MyDefs[Index].AllowedNULL)
              {
                retValue = "NULL";
              }
              else
              {
                if (collection.MyDefs[Index].Coded)
                {
                  retValue = SWUtil.scrambleText(fStringValue);
                }
                else
                {
                  int i = collection.MyDefs[Index].Fieldsize;
                  if ((i > 0) && (i < fStringValue.Length))
                  {
                    retValue = fStringValue.Substring(0, i);
                  }
                  else
                  {
                    retValue = fStringValue;
                  }
                }
                // Single quotes are doubled for SQL string-literal syntax after truncation or
                // scrambling, so it's becomes 'it''s'.
                retValue = "'" + retValue.Replace("'", "''") + "'";
              }
            }

            break;
          case DATATYPE_LONGVARCHAR: 

            // Long text is neither cut to Fieldsize nor passed through scrambleText; only quote
            // doubling is applied.
            if (fStringValue == null)
            {
              if (collection.MyDefs[Index].AllowedNULL)
              {
                retValue = "NULL";
              }
              else
              {
                retValue = "";
              }
            }
            else
            {
              if (fStringValue.Equals("") && collection.MyDefs[Index].AllowedNULL)
              {
                retValue = "NULL";
              }
              else
              {

                retValue = "'" + fStringValue.Replace("'", "''") + "'";
              }
            }

            break;
          default: 
            throw new PelteLinException("getQueryString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
        }
      }
      return retValue;
    }
		
    /// <summary>
    /// Clears the null flag when the current slot holds a non-default value, and never sets it. A
    /// zero, a zero-tick date or an empty string leaves the flag as it was. A null field given
    /// putAsInteger(5) becomes non-null, while putAsInteger(0) keeps it null.
    /// </summary>
    private void  setNotNullIfValueIsNotNull()
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
          if (fIntValue != 0)
          {
            fIsNull = false;
          }
          break;
        case DATATYPE_BOOLEAN: 
          if (fIntValue != 0)
          {
            fIsNull = false;
          }
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          if (fDoubleValue != 0)
          {
            fIsNull = false;
          }
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          if (!fDateValue.Equals(null))
          {
            if (!(fDateValue.Ticks == 0))
            {
              fIsNull = false;
            }
          }
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 

          if (fStringValue != null)
          {
            if (!fStringValue.Equals(""))
            {
              fIsNull = false;
            }
          }
          break;
        case DATATYPE_LONGVARCHAR: 

          if (fStringValue != null)
          {
            if (!fStringValue.Equals(""))
            {
              fIsNull = false;
            }
          }
          break;
        default: 

          throw new PelteLinException("getQueryString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
    }
			
    /// <summary>
    /// Raw string form of the current slot, ignoring the null flag; callers apply their own null
    /// handling. Booleans give true or false, doubles use current-culture ToString, and dates use
    /// yyyy-MM-dd HH:mm:ss, with zero ticks giving "". Strings are returned as stored and may be
    /// null.
    /// </summary>
    private System.String _getAsString()
    {
      System.String retValue = "";

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
          retValue = System.Convert.ToString(fIntValue);
          break;
        case DATATYPE_BOOLEAN: 
          if (fIntValue != 0)
          {
            retValue = "true";
          }
          else
          {
            retValue = "false";
          }
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          retValue = fDoubleValue.ToString();
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          if ((fDateValue.Equals(null)) || (fDateValue.Ticks == 0))
          {
            retValue = "";
          }
          else
          {
            retValue = fDateValue.ToString("yyyy-MM-dd HH:mm:ss");
          }
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
          retValue = fStringValue;
          break;
        case DATATYPE_LONGVARCHAR: 
          retValue = fStringValue;
          break;
        default: 
          throw new PelteLinException("getAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
      return retValue;
    }
    /// <summary>
    /// Parses the text into the slot of the field's datatype, then clears the null flag if the
    /// result is non-default. Integer types try Int32.Parse first; on failure the words true, t, j,
    /// ja, wahr, on and 1 give 1 and anything else 0. So "42" gives 42, " ja " gives 1 and "4.5"
    /// gives 0. Doubles that fail to parse become 0, and dates go through SWUtil.parseISO.
    /// </summary>
    public virtual void  putAsString(System.String sVal)
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
          try
          {
            fIntValue = System.Int32.Parse(sVal);
          }
          catch 
          {
            if ((sVal.Trim().ToUpper().Equals("true".ToUpper())) || (sVal.Trim().ToUpper().Equals("t".ToUpper())) || (sVal.Trim().ToUpper().Equals("j".ToUpper())) || (sVal.Trim().ToUpper().Equals("ja".ToUpper())) || (sVal.Trim().ToUpper().Equals("wahr".ToUpper())) || (sVal.Trim().ToUpper().Equals("on".ToUpper())) || (sVal.Trim().ToUpper().Equals("1".ToUpper())))
            {
              fIntValue = 1;
            }
            else
            {
              fIntValue = 0;
            }
          }
          break;
        case DATATYPE_BOOLEAN: 
          if ((sVal.Trim().ToUpper().Equals("true".ToUpper())) || (sVal.Trim().ToUpper().Equals("t".ToUpper())) || (sVal.Trim().ToUpper().Equals("j".ToUpper())) || (sVal.Trim().ToUpper().Equals("ja".ToUpper())) || (sVal.Trim().ToUpper().Equals("wahr".ToUpper())) || (sVal.Trim().ToUpper().Equals("on".ToUpper())) || (sVal.Trim().ToUpper().Equals("1".ToUpper())))
          {
            fIntValue = 1;
          }
          else
          {
            fIntValue = 0;
          }
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          try
          {
            fDoubleValue = System.Double.Parse(sVal);
          }
          catch 
          {
            fDoubleValue = 0;
          }
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          fDateValue = SWUtil.parseISO(sVal);
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
          fStringValue = sVal;
          break;
        case DATATYPE_LONGVARCHAR: 
          fStringValue = sVal;
          break;
        default: 

          throw new PelteLinException("putAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
      setNotNullIfValueIsNotNull();
    }
		
    /// <summary>
    /// Each overload taking isNull runs the plain put first and then sets the flag, so the explicit
    /// flag wins over the automatic clearing. putAsString("", false) therefore yields a non-null
    /// empty string.
    /// </summary>
    public virtual void  putAsString(System.String sVal, bool isNull)
    {
      putAsString(sVal);
      Null = isNull;
    }
		
    /// <summary>
    /// Stores the integer in the datatype's slot. Date types treat it as a tick count, so 1 means
    /// one tick past DateTime(0), and string types store its decimal text.
    /// </summary>
    public virtual void  putAsInteger(int iVal)
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
          fIntValue = iVal;
          break;
        case DATATYPE_BOOLEAN: 
          fIntValue = iVal;
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          fDoubleValue = iVal;
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          fDateValue = new System.DateTime(iVal);
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
          fStringValue = System.Convert.ToString(iVal);
          break;
        case DATATYPE_LONGVARCHAR: 
          fStringValue = System.Convert.ToString(iVal);
          break;
        default: 

          throw new PelteLinException("putAsInteger: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
      setNotNullIfValueIsNotNull();
    }
		
    public virtual void  putAsInteger(int iVal, bool isNull)
    {
      putAsInteger(iVal);
      Null = isNull;
    }
		
    /// <summary>
    /// Integer and boolean slots take the value truncated toward zero, so 2.7 stores 2 and 0.5
    /// stores 0, which for a boolean means false. Date types ignore the value, though the null-flag
    /// check still runs.
    /// </summary>
    public virtual void  putAsDouble(double fVal)
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
          fIntValue = (int) fVal;
          break;
        case DATATYPE_BOOLEAN: 
          fIntValue = (int) fVal;
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          fDoubleValue = fVal;
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
          fStringValue = fVal.ToString();
          break;
        case DATATYPE_LONGVARCHAR: 
          fStringValue = fVal.ToString();
          break;
        default: 

          throw new PelteLinException("putAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
      setNotNullIfValueIsNotNull();
    }
		
    public virtual void  putAsDouble(double fVal, bool isNull)
    {
      putAsDouble(fVal);
      Null = isNull;
    }
		
    /// <summary>
    /// Only string and date datatypes accept a date; numeric and boolean fields throw. String
    /// fields store the date in the "r" pattern.
    /// </summary>
    public virtual void  putAsDate(System.DateTime dtVal)
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
        case DATATYPE_LONGVARCHAR: 
          if (!dtVal.Equals(null))
          {
            fStringValue = dtVal.ToString("r");
          }
          else
          {
            fStringValue = "";
          }
          break;
        case DATATYPE_TIMESTAMP: 
        case DATATYPE_DATE: 
        case DATATYPE_TIME: 
          fDateValue = dtVal;
          break;
        default: 

          throw new PelteLinException("putAsDate: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
      setNotNullIfValueIsNotNull();
    }
		
    public virtual void  putAsDate(System.DateTime dtVal, bool isNull)
    {
      putAsDate(dtVal);
      Null = isNull;
    }
		
    /// <summary>
    /// Numeric slots store 1 or 0, and string slots store the words true or false; date types
    /// throw. Because false stores a default value, putAsBoolean(false) on a null field keeps it
    /// null.
    /// </summary>
    public virtual void  putAsBoolean(bool bVal)
    {

      switch (collection.MyDefs[Index].Datatype)
      {
        case DATATYPE_SMALLINT: 
        case DATATYPE_INTEGER: 
        case DATATYPE_TINYINT: 
        case DATATYPE_BIGINT: 
        case DATATYPE_BOOLEAN: 
          if (bVal)
          {
            fIntValue = 1;
          }
          else
          {
            fIntValue = 0;
          }
          break;
        case DATATYPE_SINGLE: 
        case DATATYPE_DOUBLE: 
        case DATATYPE_NUMERIC: 
          if (bVal)
          {
            fDoubleValue = 1;
          }
          else
          {
            fDoubleValue = 0;
          }
          break;
        case DATATYPE_CHAR: 
        case DATATYPE_VARCHAR: 
          if (bVal)
          {
            fStringValue = "true";
          }
          else
          {
            fStringValue = "false";
          }
          break;
        case DATATYPE_LONGVARCHAR: 
          if (bVal)
          {
            fStringValue = "true";
          }
          else
          {
            fStringValue = "false";
          }
          break;
        default: 

          throw new PelteLinException("putAsBoolean: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
      }
      setNotNullIfValueIsNotNull();
    }
		
    public virtual void  putAsBoolean(bool bVal, bool isNull)
    {
      putAsBoolean(bVal);
      Null = isNull;
    }
		
    /// <summary>
    /// Copies every snapshot slot and the null flag back, undoing all puts since the last read or
    /// setOrgData, after which Changed is false.
    /// </summary>
    public virtual void  resetDataToOrg()
    {
      fStringValue = fStringValueOrg;
      fIntValue = fIntValueOrg;
      fDoubleValue = fDoubleValueOrg;
      fDateValue = fDateValueOrg;
      fIsNull = fIsNullOrg;
    }
		
    /// <summary>
    /// Makes the current values the new baseline for Changed and resetDataToOrg. All slots are
    /// copied, not only the one the datatype uses.
    /// </summary>
    public virtual void  setOrgData()
    {
      fStringValueOrg = fStringValue;
      fIntValueOrg = fIntValue;
      fDoubleValueOrg = fDoubleValue;
      fDateValueOrg = fDateValue;
      fIsNullOrg = fIsNull;
    }
		
    /// <summary>
    /// Searches the reader's columns in order for a name equal to fieldname, ignoring case, and
    /// returns the first match. When no name matches it returns 0, the same result as a match on
    /// the first column.
    /// </summary>
    public int getIndexOfField(SqlDataReader ds, System.String fieldname)
    {
      int retValue = 0;
      for (int i = 0; i < ds.FieldCount; i++)
      {
        if (ds.GetName(i).ToLower().Equals(fieldname.ToLower()))
        {
          retValue = i;
          break;
        }
      }
      return retValue;
    }

  }
}
