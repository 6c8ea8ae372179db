/*
 * Turns an uploaded, encoded licence transport string into in-memory licence value set objects,
 * stores them, and builds the encoded string sent back for a download.
 * buildObjectsFromTransportstring loads or creates one LicValueSet and one LVSActivation for a WAS
 * activation, keeps them in instance fields and applies the decoded transport data to them.
 * storeUploadedLic must then be called on the same instance to write those objects, optionally
 * inside its own transaction. downloadLic works on its own local collection and checks a security
 * code through checkForDownload before encoding the stored data. Every public method reports an
 * integer code, with 0 meaning success.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PelteLin.NET;
using System.Reflection;

namespace LpWeb
{
    public class LicUploader
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The activation and value set picked or created by buildObjectsFromTransportstring;
        /// storeUploadedLic links and saves them, so if the build step never assigned them the
        /// store throws inside its inner try and returns 3008.
        /// </summary>
        private LVSActivation lvsa;
        private LicValueSet lvs;

        /// <summary>
        /// Collections filled by the build step and written by storeUploadedLic; downloadLic
        /// declares its own local collection and leaves these untouched.
        /// </summary>
        private LicValueSets licvaluesets = new LicValueSets();
        private LVSActivations lvsactivations = new LVSActivations();

        public LicUploader()
        {            
        }

        /// <summary>
        /// Doubles every single quote so a name can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null passes through unchanged.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the stored value set for this WAS activation, or prepares new objects, then
        /// applies the uploaded data in memory without storing anything. Returns 0, 3009 when a
        /// read fails or the activation row is missing, 3998 on any exception, or the nonzero code
        /// of applyTransportData.
        /// </summary>
        public int buildObjectsFromTransportstring(SJDBProperty dbp, string lvsname, string lic, Int32 idWASActivation, Int32 sourcetype, string code, Boolean bMultipleLVS, string lvsDefaultName, Boolean overwriteServerChanges)
        {
            int retcode = 0;

            try
            {
                // Reverses the client's encoding in two steps, decrypt with the upload key and
                // then decode; downloadLic applies the opposite steps in the opposite order.
                string transport = PelteLin64.decryptBase64(lic, LPWebConstants.ENCODEKEY_TRANSPORTSTRING_UP);
                transport = PelteLin64.decode64(transport);

                // StringSplitOptions.None keeps empty fields, so each transport item stays at its
                // position even when blank.
                string[] seps = new string[] { clsVB.Chr(0) };
                string[] result = transport.Split(seps, StringSplitOptions.None);
                
                ArrayList transportData = new ArrayList();
                transportData.AddRange(result);
                
                // One shared FROM/WHERE tail feeds both the value-set select and the activation
                // select below, so both collections come from the same join rows; only with
                // bMultipleLVS is the match narrowed to the given set name.
                string getexisting = "from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet where a.idxWASActivation = " + idWASActivation + " ";
                if (bMultipleLVS)
                {
                    getexisting += "and v.LVSName = '" + escapeSql(lvsname) + "'";                    
                }
                
                if (licvaluesets.readCollFromDB(dbp, "select v.* " + getexisting))
                {
                    // Only the first matching row is used when several exist.
                    if (licvaluesets.Count > 0)
                    {
                        if (lvsactivations.readCollFromDB(dbp, "select a.* " + getexisting))
                        {
                            // A value set joined to this activation but no activation row from the
                            // same join is treated as an internal error.
                            if (lvsactivations.Count == 0)
                            {
                                retcode = 3009;
                                log.Error("Internal Error: LVSActivation not found");
                            }
                            else
                            {
                                lvsa = (LVSActivation)lvsactivations[0];
                                lvs = (LicValueSet)licvaluesets[0];
                                // Loads the set's values so they can be tagged and overwritten
                                // below.
                                if (!lvs.readAllData(dbp))
                                {
                                    log.Error("Can not load LicValueSet for changing");
                                    retcode = 3009;
                                }
                            }
                        }
                        else
                        {
                            log.Error("Can not read LVSActivation");
                            retcode = 3009;
                        }
                    }
                    else
                    {
                        // No stored set yet: a fresh activation and value set are created and
                        // added to the collections, so storeUploadedLic will write them as new
                        // rows.
                        lvsa = new LVSActivation();
                        lvsa.initObject(lvsactivations);
                        lvsactivations.Add(lvsa);

                        lvs = new LicValueSet();
                        lvs.initObject(licvaluesets);
                        licvaluesets.Add(lvs);
                        // An empty name falls back to the default name. In single-set mode
                        // sourcetype 2 always uses the default name, and other source types use it
                        // unless it is literally "default"; e.g. lvsname "A" with default
                        // "default" and sourcetype 1 keeps "A", while default "B" gives "B".
                        if (lvsname.Equals(""))
                            lvsname = lvsDefaultName;

                        if (!bMultipleLVS)
                        {
                            if (sourcetype == 2)
                            {
                                lvsname = lvsDefaultName;
                            }
                            else
                            {
                                if (!lvsDefaultName.Equals("default"))
                                {
                                    lvsname = lvsDefaultName;
                                }
                            }
                        }
                        lvs.getFieldByName("LVSName").AsString = lvsname;
                        lvs.getFieldByName("Sourcetype").AsInteger = sourcetype;
                    }
                }
                else
                {
                    log.Error("Can not read LicValueSet");
                    retcode = 3009;
                }

                // Runs only when every lookup above succeeded.
                if (retcode == 0)
                {
                    // The code is stored after re-encoding with the internal key, the form
                    // checkForDownload later compares against.
                    lvs.getFieldByName("code").AsString = encodeForUpload(code);
                    
                    // Every existing value is tagged before the transport data is applied, and
                    // tagged values are deleted only when applying returns 0, so a failed apply
                    // deletes nothing.
                    lvs.tagAllLicValues();
                    
                    retcode = lvs.applyTransportData(transportData, overwriteServerChanges);
                    if (retcode == 0)
                    {
                        lvs.deleteTaggedLicValues();
                    }
                    else
                        log.Error("Applying transport data failed with error " + retcode);
                }
            }
            catch (Exception e)
            {
                // Any exception in the steps above, including decrypting or decoding, gives 3998.
                log.Error("buildObjectsFromTransportstring failed", e);
                retcode = 3998;
            }
            return retcode;
        }

        /// <summary>
        /// Writes the objects prepared by buildObjectsFromTransportstring in the order value sets,
        /// their data, then the activation, because the activation needs the stored value set's id
        /// and, with storeTheNewActivation, the id of the first WAS activation just stored. Returns
        /// 0, 3008 when storing fails or throws, or 3998 if committing or rolling back throws.
        /// </summary>
        public int storeUploadedLic(SJDBProperty dbp, bool useOwnTransaction, Int32 idWASActivation, WASActivations wasacts, bool storeTheNewActivation)
        {
            int retcode = 3998;

            try
            {
                try
                {
                    // With useOwnTransaction false the caller owns the transaction; this method
                    // then neither commits nor rolls back.
                    if (useOwnTransaction)
                        dbp.startTransaction();

                    if (licvaluesets.storeCollInDB(dbp))
                    {
                        Boolean allok = true;

                        foreach (LicValueSet licvalueset in licvaluesets)
                        {
                            // Because of the short circuit, once one set fails storeAllData is not
                            // called for later sets, while removeEmpties still runs for each set.
                            allok = allok && licvalueset.storeAllData(dbp);
                            licvalueset.removeEmpties(dbp);
                        }

                        if (allok)
                        {
                            // The new WAS activation is stored first so its id can be read back
                            // and copied; only the first entry of wasacts is used.
                            if (storeTheNewActivation)
                            {
                                if(!wasacts.storeCollInDB(dbp))
                                    throw new Exception("Can not store a new activation");
                                else                            
                                    lvsa.getFieldByName("idxWASActivation").AsInteger = ((WASActivation)wasacts[0]).getFieldByName("idWASActivation").AsInteger;
                            }
                            else
                            {
                                lvsa.getFieldByName("idxWASActivation").AsInteger = idWASActivation;
                            }
                            // The value set's id is read here, after the value sets were stored
                            // above.
                            lvsa.getFieldByName("idxLicValueSet").AsInteger = lvs.getFieldByName("idLicValueSet").AsInteger;
                            if (lvsactivations.storeCollInDB(dbp))
                            {
                                retcode = 0;                           
                            }
                            else
                            {
                                log.Error("Saving of LVSActivations failed.");
                                retcode = 3008;
                            }                            

                        }
                        else
                        {
                            log.Error("Saving of LicValueSets data failed.");
                            retcode = 3008;
                        }
                    }
                    else
                    {
                        log.Error("Saving of LicValueSets failed.");
                        retcode = 3008;
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error storing data", e);
                    retcode = 3008;
                }

                // Commit or rollback runs after the inner catch, so an exception while storing
                // still leads to a rollback.
                if (useOwnTransaction)
                    if (retcode == 0)
                       dbp.commit();
                    else
                      dbp.rollback();
            }
            catch (Exception ex)
            {
                // Reached when starting a transaction is not the cause but commit or rollback
                // throws; the result is then 3998 even if storing itself succeeded.
                log.Error("storeUploadedLic failed", ex);
                retcode = 3998;
            }

            return retcode;
        }

        /// <summary>
        /// Builds the encoded licence string for a client from the stored value set of a WAS
        /// activation. Returns 0 and sets lic, 3040 when no set is stored, 3014 when the security
        /// code does not match, or 3009 when reading fails; lic is left unchanged on any nonzero
        /// code, and exceptions are not caught here.
        /// </summary>
        public int downloadLic(SJDBProperty dbp, 
            string lvsname, 
            Int32 idWASActivation, 
            Int32 sourcetype, 
            Boolean full, 
            string code, 
            ref string lic,
            Boolean bMultipleLVS)
        {
            int retcode = 3998;

            // getTransportData receives 1 for a full export and 2 otherwise.
            int fullArg = full ? 1 : 2;

            // A local collection hiding the field of the same name, so a download never disturbs
            // objects prepared for an upload.
            LicValueSets licvaluesets = new LicValueSets();
            string getExistingByForce;

            // With several sets per activation the lookup also filters by source type and, when a
            // name is given, by name; in single-set mode only the activation id is used.
            if (bMultipleLVS)
            {
                getExistingByForce = "select v.* from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet where v.sourcetype = " + sourcetype + " and a.idxWASActivation = " + idWASActivation + " ";
                
                if (!lvsname.Equals(""))
                {
                    getExistingByForce += "and v.LVSName = '" + escapeSql(lvsname) + "'";                    
                }
            }
            else
            {
                getExistingByForce = "select v.* from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet where a.idxWASActivation = " + idWASActivation + " ";
            }          

            if (licvaluesets.readCollFromDB(dbp, getExistingByForce))
            {
                if (licvaluesets.Count > 0)
                {
                    // Only the first matching set is checked and exported.
                    if (checkForDownload(code, ((LicValueSet)licvaluesets[0]).getFieldByName("code").AsString))
                    {
                        if (((LicValueSet)licvaluesets[0]).readAllData(dbp))
                        {
                            // Encodes in the reverse order of the upload path: encode first, then
                            // encrypt with the download key.
                            lic = ((LicValueSet)licvaluesets[0]).getTransportData(fullArg);
                            lic = PelteLin64.encode64(lic);
                            lic = PelteLin64.encryptBase64(lic, LPWebConstants.ENCODEKEY_TRANSPORTSTRING_DOWN);

                            retcode = 0;
                        }
                        else
                        {
                            retcode = 3009;
                            log.Error("Error reading data for LicValueSet");
                        }
                    }
                    else
                    {
                        retcode = 3014;
                        log.Error("Security code for the LVS does not match");
                    }
                }
                else
                {
                    retcode = 3040;
                    // Logged only at debug level, unlike the other failure codes of this method.
                    log.Debug("No LicValueSets for this Activation found");
                }
            }
            else
            {
                retcode = 3009;
                log.Error("Error reading LicValueSets for download");
            }

            return retcode;
        }      

        /// <summary>
        /// Converts a client-supplied code from the download key to the internal key by decrypting
        /// and re-encrypting; an empty code is returned as is without either step.
        /// </summary>
        private string encodeForUpload(string code)
        {
            string newcode = code;
            if (!(code.Equals("")))
            {
                newcode = PelteLin64.decryptBase64(newcode, LPWebConstants.DOWNLOAD_CODE);
                newcode = PelteLin64.encryptBase64(newcode, LPWebConstants.DOWNLOAD_CODE_INTERNAL);
            }

            return newcode;
        }

        /// <summary>
        /// Returns true when the stored code is empty, so such a set can be downloaded with any
        /// code. Otherwise the supplied code is converted to the internal form and, if longer, cut
        /// to the stored length before an exact comparison; e.g. a stored length of 10 against a
        /// converted length of 16 compares the first 10 characters, while a converted code shorter
        /// than the stored one never matches.
        /// </summary>
        public Boolean checkForDownload(string code, string codeLVS)
        {
            Boolean bok = false;
            
            if (codeLVS.Equals(""))
            {
                bok = true;
            }
            else
            {
                string newcode = encodeForUpload(code);
                if (codeLVS.Length < newcode.Length)
                {
                    newcode = newcode.Substring(0, codeLVS.Length);
                }

                if (codeLVS.Equals(newcode))
                {
                    bok = true;
                }
                else
                {
                    bok = false;
                }
            }            

            return bok;
        }
    }
}
