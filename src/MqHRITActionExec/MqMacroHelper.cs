/*
 * Replaces macro tokens in a text with values for one record. Field macros are read from the
 * record's row in tblDts of the cenDat store and then rewritten by transformation rows from the
 * cenDef store; other names go to a macro collection built from the project. ResolveMacros drives
 * the work: it opens the record row once and shares it across all field tokens. The macro
 * collection is created on the first non-field token and kept for the life of the instance. Errors
 * are wrapped, logged and rethrown.
 */
using System;
using MqCenX20;
using MqDBTools404;
using MqUtilsNET;
using ADODB;
using MqCenInt;
using System.Text.RegularExpressions;
using MqRulesNET;
using MqSQL10;

namespace MqHRITActionExec
{
    public class MqMacroHelper
    {
        /// <summary>
        /// Created lazily by InitializeMacroCollection and reused by every later call on this
        /// instance, even one with a different project or application object.
        /// </summary>
        private CMqMacroCollection macroCollection;

        /// <summary>
        /// Pairs a parsed field token with its name; fieldId holds the number when the name parses
        /// as an int, and 0 otherwise.
        /// </summary>
        private struct MqFieldMacro
        {
            public string fieldName;
            public MqParserItem parserItem;
            public int fieldId;

            public MqFieldMacro(string fieldName, MqParserItem parserItem, int fieldId)
            {
                this.fieldName = fieldName;
                this.parserItem = parserItem;
                this.fieldId = fieldId;
            }
        }

        /// <summary>
        /// Values of the transformation type column: 1 applies a row as a case-insensitive regex, 2
        /// as plain text replacement, and any other value is skipped.
        /// </summary>
        private enum FieldType
        {
            Regex = 1,
            Text = 2
        }

        private void InitializeMacroCollection(CMqProject project, IMqCenApp cenApp)
        {
            try
            {
                // Only the first call builds the collection, so the project and cenApp of that
                // call decide its contents.
                if (this.macroCollection == null)
                {
                    CMqDataStore oDefDS = MqCenUtils.GetDataStore(project.GetAllDataStores(), cenDataStoreType.cenDef);
                    string macroFolder = project.ProjectFolder;
                    // Initialize takes its arguments by reference, so each goes through a local;
                    // the application object is held as object to match the parameter type.
                    object cenAppCast = cenApp;

                    this.macroCollection = new CMqMacroCollection();
                    this.macroCollection.Initialize(ref oDefDS, ref macroFolder, ref cenAppCast);
                }
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Resolves the macros of a text for a record: &lt;MqField:Name&gt; (or a field ID) gives the record's value, transformed by the
        /// field's rows of tblFieldMacroTransf; any other &lt;Name&gt; that the project's macro collection holds gives that macro's value.
        /// </summary>
        public string ResolveMacros(string text, bool fMacrosOnly, int recordID, CMqProject project, IMqCenApp cenApp)
        {
            Recordset issue = null;
            try
            {
                // Each parsed item gives a Name, used for lookup, and a Token, the exact text that
                // gets replaced.
                foreach (MqParserItem item in MqParserItem.Parse(text))
                {
                    string value = null;
                    if (item.Name.StartsWith(Constants.MQ_FIELD_MACRO_NAME))
                    {
                        string fieldName = item.Name.Substring(Constants.MQ_FIELD_MACRO_NAME.Length);
                        // Example: a name of "12" after the prefix gives fieldId 12, while "Title"
                        // gives 0; int.Parse runs only after TryParse has succeeded, so it cannot
                        // throw here.
                        MqFieldMacro fieldMacro = new MqFieldMacro(fieldName, item, IsNumeric(fieldName) ? int.Parse(fieldName) : 0);
                        // The record row is opened on the first field macro and shared by all
                        // later ones; the finally block closes it.
                        if (issue == null)
                        {
                            issue = OpenRecordset("SELECT * FROM [tblDts] WHERE [nID]=" + recordID, project);
                        }

                        // If no row has this ID, value stays null and the token is left in the
                        // text.
                        if (!issue.EOF)
                        {
                            object field = fieldMacro.fieldName;
                            // A positive ID is mapped to the field's tName; if tblFields has no
                            // such row, the digits themselves are used as the column name. Zero or
                            // negative numbers such as "-3" skip the lookup.
                            if (fieldMacro.fieldId > 0)
                            {
                                Recordset fieldDef = OpenRecordset("SELECT [tName] FROM [tblFields] WHERE [nID]=" + fieldMacro.fieldId, project);
                                field = fieldDef.EOF ? field : MqCenUtils.IfNull(fieldDef.Fields[0]);
                                MqCenUtils.CloseRecordsetADO(fieldDef);
                            }

                            // Transformation rows are selected by the name as written in the
                            // macro, so a field written by ID and the same field written by name
                            // select different rows.
                            value = TransformField(fieldMacro.fieldName, MqCenUtils.IfNull(GetFieldValue(issue, field)), project);
                        }
                    }
                    else
                    {
                        // Non-field names go to the macro collection, which is built here when
                        // first needed; a name it lacks leaves value null and the token unchanged.
                        InitializeMacroCollection(project, cenApp);
                        string macroName = item.Name;
                        if (this.macroCollection.Exists(ref macroName))
                        {
                            value = this.macroCollection.get_Item(ref macroName).GetValue(recordID);
                        }
                    }

                    if (value != null)
                    {
                        // String.Replace swaps every occurrence, so a token repeated in the text
                        // is fully handled by its first item.
                        text = text.Replace(item.Token, value);
                    }
                }

                return text;
            }
            catch (Exception ex)
            {
                // The wrapped exception is logged and rethrown, and the finally block still closes
                // the record row.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
            finally
            {
                if (issue != null)
                {
                    MqCenUtils.CloseRecordsetADO(issue);
                }
            }
        }

        /// <summary>
        /// Runs the query on the cenDat store's connection, asking for it to be ensured open; the
        /// caller owns the returned recordset and must close it.
        /// </summary>
        private Recordset OpenRecordset(string sql, CMqProject project)
        {
            cenDSConnectionReturnEnum conEnum = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
            Recordset rs = new Recordset();
            rs.Open(sql, MqCenUtils.GetDataStore(project.GetAllDataStores(), cenDataStoreType.cenDat).GetConnection(conEnum));
            return rs;
        }

        /// <summary>
        /// int.TryParse accepts a sign and surrounding white space; decimals, empty text and values
        /// outside the int range give false.
        /// </summary>
        private static bool IsNumeric(string stringToTest)
        {
            int result;

            return int.TryParse(stringToTest, out result);
        }

        /// <summary>
        /// The Fields indexer takes a column name or an index; an unknown column raises an error
        /// that is logged and rethrown.
        /// </summary>
        private object GetFieldValue(Recordset issue, object fieldName)
        {
            try
            {
                return issue.Fields[fieldName].Value;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Applies every transformation row whose field-type column equals MacroFieldName, in the
        /// order the rows come back. Each row works on the output of the previous one, and the
        /// final text is returned.
        /// </summary>
        private string TransformField(string MacroFieldName, string text, CMqProject project)
        {
            try
            {
                // The name is quoted with single quotes doubled, and null becomes empty: O'Neil
                // becomes 'O''Neil'.
                string sql = string.Format(Constants.SQL_SELECT_FROM_WHERE_EQUAL, Constants.SQL_ALL,
                    MqCenUtils.BracketString(Constants.TBL_FIELD_MACRO_TRANSF),
                    MqCenUtils.BracketString(Constants.FLD_FIELD_TYPE), "'" + (MacroFieldName ?? string.Empty).Replace("'", "''") + "' ");

                cenDSConnectionReturnEnum conEnum = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
                Recordset rs = new Recordset();
                // The rules come from the cenDef store, while the record itself comes from cenDat.
                CMqDataStore dataAdmin = MqCenUtils.GetDataStore(project.GetAllDataStores(), cenDataStoreType.cenDef);
                rs.Open(sql, dataAdmin.GetConnection(conEnum));

                while (!rs.EOF)
                {
                    var textToReplace = MqCenUtils.IfNull(rs.Fields[Constants.FLD_TEXT_TO_REPLACE]);
                    var TransformationString = MqCenUtils.IfNull(rs.Fields[Constants.FLD_TRANSFORMATION]);
                    int transformationType = MqCenUtils.IfNullL(rs.Fields[Constants.FLD_TRANSFTYPE].Value);

                    if (transformationType == (int)FieldType.Regex)
                    {
                        // An empty replacement becomes a single space, so a rule never deletes a
                        // match outright.
                        if (textToReplace == String.Empty)
                        {
                            textToReplace = " ";
                        }

                        text = TagReplacementRegex(text, TransformationString, textToReplace);
                    }
                    else if (transformationType == (int)FieldType.Text)
                    {
                        if (textToReplace == String.Empty)
                        {
                            textToReplace = " ";
                        }

                        text = TagReplacement(text, TransformationString, textToReplace);
                    }
                    rs.MoveNext();
                }

                MqCenUtils.CloseRecordsetADO(rs);

                return text;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// The Transformation column is the pattern and TextToReplace the replacement, matched
        /// case-insensitively, and $ groups in the replacement are expanded. Example: pattern \s+
        /// with replacement _ turns "a  b" into "a_b".
        /// </summary>
        private string TagReplacementRegex(string text, string Transformation, string TextToReplace)
        {
            text = Regex.Replace(text, Transformation, TextToReplace, RegexOptions.IgnoreCase);
            return text;
        }

        /// <summary>
        /// Ordinal, case-sensitive replacement of every occurrence; an empty Transformation makes
        /// String.Replace throw ArgumentException, which TransformField wraps and logs.
        /// </summary>
        private string TagReplacement(string text, string Transformation, string TextToReplace)
        {
            text = text.Replace(Transformation, TextToReplace);
            return text;
        }
    }
}
