/*
 * Builds the HTML pieces of a model export and the dependency trees for measures. ExportRLMeasures
 * and ExportRoles each build an HtmlTable with a header row, render it to a string and append it,
 * under a heading, to the shared htmlOutput string, so the order of their calls sets the order of
 * the sections. GetMeasureDependency and GetMeasureReverseDependency query the calc-dependency DMV
 * through GetTableFromDB and recurse into TreeNode trees, which TreeNodeToUL turns into nested
 * list markup. ExportMBeautified colours an M script through ColourMScript and returns it with its
 * heading instead of appending it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.AnalysisServices.Tabular;

using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Linq;


namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Lists every row of Shared_Objects.dtReportLevelMeasures, which must have the columns
        /// "Measure Name", "Table Name" and "Measure Expression"; an empty table still yields the
        /// header row.
        /// </summary>
        private void ExportRLMeasures()
        {
            string ReportLevelMeasureLabel = "<hr></hr><br></br><h3><div>List of Report Level Measures:</div></h3><br></br>";

            HtmlTable htmlTable = new HtmlTable();
            htmlTable.Border = 1;
            htmlTable.CellPadding = 3;

            HtmlTableRow htmlTableRow = new HtmlTableRow();
            HtmlTableCell htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Measure Name";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Table Name";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Expression";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTable.Rows.Add(htmlTableRow);


            //dtReportLevelMeasures
            foreach (DataRow dr in Shared_Objects.dtReportLevelMeasures.Rows)
            {
                string MeasureName = dr["Measure Name"].ToString();
                string TableName = dr["Table Name"].ToString();
                string Expression = dr["Measure Expression"].ToString();
                // The expression is HTML-encoded by hand and wrapped in pre because it goes into
                // InnerHtml, so DAX operators like < show as text while its line breaks and
                // indentation survive; the other cells use InnerText, which encodes on its own.
                Expression = "<pre>" + System.Net.WebUtility.HtmlEncode(Expression) + "</pre>";

                htmlTableRow = new HtmlTableRow();
                htmlTableCell = new HtmlTableCell();
                htmlTableCell.InnerText = MeasureName;
                htmlTableRow.Cells.Add(htmlTableCell);

                htmlTableCell = new HtmlTableCell();
                htmlTableCell.InnerText = TableName;
                htmlTableRow.Cells.Add(htmlTableCell);

                htmlTableCell = new HtmlTableCell();
                htmlTableCell.InnerHtml = Expression;
                htmlTableRow.Cells.Add(htmlTableCell);

                htmlTable.Rows.Add(htmlTableRow);
            }

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            HtmlTextWriter htw = new HtmlTextWriter(sw);

            // RenderControl writes the finished table into sb through the HtmlTextWriter and
            // StringWriter chain.
            htmlTable.RenderControl(htw);

            // Appended rather than assigned, so the section lands after whatever earlier export
            // steps already put into htmlOutput.
            htmlOutput += ReportLevelMeasureLabel + sb.ToString();
        }


        /// <summary>
        /// Builds the tree of objects that depend on CalcName, top-down: each row of the DMV whose
        /// referenced_object is CalcName becomes a child, expanded by the overload. Because the
        /// overload has no try of its own, a failure at any depth lands here, is logged under the
        /// tag "GetMeasureDependency" and yields a bare root.
        /// </summary>
        private TreeNode GetMeasureReverseDependency(string CalcName)
        {
            try
            {
                // Single quotes are doubled so the name stays inside the quoted literal, e.g.
                // Sales's becomes 'Sales''s'.
                string sql = "select * from $system.discover_calc_dependency where referenced_object='" + CalcName.Replace("'", "''") + "'";
                DataTable dtDependency = GetTableFromDB(sql);

                TreeNode root = new TreeNode("Measure: " + CalcName);
                // The root sits in a TreeView that is never shown, because TreeNode.FullPath, used
                // for the cycle check in the overload, throws for a node that belongs to no
                // TreeView.
                TreeView tv = new TreeView();
                tv.Nodes.Add(root);

                foreach (DataRow dr in dtDependency.Rows)
                {
                    // Lowering first makes ToTitleCase act on all-caps DMV values, e.g. "MEASURE"
                    // becomes "Measure".
                    string Type = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["object_type"].ToString().ToLower());
                    GetMeasureReverseDependency(dr["object"].ToString(), Type, root);
                }

                return root;
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetMeasureDependency");
                return new TreeNode("Measure: " + CalcName);
            }
        }
        /// <summary>
        /// Adds a node for CalcName under parent, then one child per object that references it,
        /// recursing until an object has no dependents or a cycle is found.
        /// </summary>
        private void GetMeasureReverseDependency(string CalcName, string Type, TreeNode parent)
        {
            string sql = "select * from $system.discover_calc_dependency where referenced_object='" + CalcName.Replace("'", "''") + "'";
            DataTable dtDependency = GetTableFromDB(sql);

            TreeNode node = new TreeNode(Type + ": " + CalcName);
            parent.Nodes.Add(node);


            if (dtDependency.Rows.Count != 0)
            {
                foreach (DataRow dr in dtDependency.Rows)
                {
                    string NewType = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["object_type"].ToString().ToLower());
                    string NewLabel = NewType + ": " + dr["object"].ToString();
                    // FullPath joins the labels from the root to this node with backslashes; if
                    // the new label is already on that path, the chain loops, so a leaf ending in
                    // " ..." is added instead of recursing forever. Only ancestors are checked, so
                    // one object may still appear in several branches.
                    if (!node.FullPath.Split('\\').Contains(NewLabel))
                    {
                        GetMeasureReverseDependency(dr["object"].ToString(), NewType, node);
                    }
                    else
                    {
                        node.Nodes.Add(new TreeNode(NewLabel + " ..."));
                    }
                }
            }
        }


        /// <summary>
        /// The forward counterpart: finds what CalcName references (rows whose object is CalcName)
        /// and expands each referenced object, logging failures under "GetLowerCalcs".
        /// </summary>
        private TreeNode GetMeasureDependency(string CalcName)
        {
            try
            {
                string sql = "select * from $system.discover_calc_dependency where object='" + CalcName.Replace("'", "''") + "'";
                DataTable dtDependency = GetTableFromDB(sql);

                string label = "Measure: " + CalcName;
                TreeNode root = new TreeNode(label);
                TreeView tv = new TreeView();
                tv.Nodes.Add(root);

                if (dtDependency.Rows.Count != 0)
                {
                    foreach (DataRow dr in dtDependency.Rows)
                    {
                        string Type = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["referenced_object_type"].ToString().ToLower());

                        // referenced_table is passed down so each child label can name the table
                        // of the object.
                        GetMeasureDependency(dr["referenced_object"].ToString(), Type, dr["referenced_table"].ToString(), root);
                    }
                }
                return root;
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetLowerCalcs");
                return new TreeNode("Measure: " + CalcName);
            }
        }

        private void GetMeasureDependency(string CalcName, string Type, string Table, TreeNode parent)
        {
            string sql = "select * from $system.discover_calc_dependency where object='" + CalcName.Replace("'", "''") + "'";
            DataTable dtDependency = GetTableFromDB(sql);

            string label = Type + ": " + CalcName;
            // Objects other than tables get the table in their label: type "Column", name
            // "Amount", table "Sales" gives "Column: Amount (Table: Sales)", while a table gives
            // just "Table: Sales".
            if (Type != "Table")
                label += " (Table: " + Table + ")";

            TreeNode node = new TreeNode(label);
            parent.Nodes.Add(node);


            if (dtDependency.Rows.Count != 0)
            {
                foreach (DataRow dr in dtDependency.Rows)
                {
                    string NewTable = dr["referenced_table"].ToString();
                    string NewCalcName = dr["referenced_object"].ToString();
                    string NewType = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["referenced_object_type"].ToString().ToLower());
                    string NewLabel = NewType + ": " + NewCalcName;
                    if (NewType != "Table")
                        NewLabel += " (Table: " + NewTable + ")";

                    // Same ancestor check as the reverse tree, but it compares labels that include
                    // the table suffix, so the new label is built the same way as in the lines
                    // above.
                    if (!node.FullPath.Split('\\').Contains(NewLabel))
                    {
                        GetMeasureDependency(NewCalcName, NewType, NewTable, node);
                    }
                    else
                    {
                        node.Nodes.Add(new TreeNode(NewLabel + "   ..."));
                    }
                }
            }
        }



        /// <summary>
        /// A tree with no children becomes only its encoded text, with no list; otherwise the root
        /// becomes a caret span over a nested list holding the whole subtree.
        /// </summary>
        private string TreeNodeToUL(TreeNode tn)
        {
            if (tn.Nodes.Count == 0)
            {
                return System.Net.WebUtility.HtmlEncode(tn.Text);
            }
            else
            {
                string html = "<ul id=\"myUL\">\r\n";
                // The root's text is encoded so object names with < or & stay text inside the
                // generated markup.
                html += "<li><span class=\"caret\">" + System.Net.WebUtility.HtmlEncode(tn.Text) + "</span><span class=\"dropDownCaret\">\r\n";
                html += "<ul class=\"nested\">\r\n";
                html += TreeNodeToULRecursion(tn);
                html += "</ul></span></li>\r\n";
                html += "</ul>";

                return html;
            }
        }

        /// <summary>
        /// Emits one li per child: leaves as plain encoded text, children with their own children
        /// as a caret span followed by a nested ul built by recursing.
        /// </summary>
        private string TreeNodeToULRecursion(TreeNode tn)
        {
            string html = "";
            foreach (TreeNode child in tn.Nodes)
            {
                if (child.Nodes.Count == 0)
                {
                    html += "<li>" + System.Net.WebUtility.HtmlEncode(child.Text) + "</li>\r\n";
                }
                else
                {
                    html += "<li><span class=\"caret\">" + System.Net.WebUtility.HtmlEncode(child.Text) + "</span>\r\n";
                    html += "<ul class=\"nested\">\r\n";
                    html += TreeNodeToULRecursion(child);
                    html += "</ul></li>\r\n";
                }
            }
            return html;
        }



        /// <summary>
        /// Writes one row per table permission of each role in server.Databases[DBName]; a role
        /// without table permissions adds no row, and its description repeats on every row it does
        /// have.
        /// </summary>
        private void ExportRoles()
        {
            string RoleLabel = "<hr></hr><br></br><h3><div>List of Roles:</div></h3><br></br>";

            HtmlTable htmlTable = new HtmlTable();
            htmlTable.Border = 1;
            htmlTable.CellPadding = 3;

            HtmlTableRow htmlTableRow = new HtmlTableRow();
            HtmlTableCell htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Role Name";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Table Name";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Description";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTableCell = new HtmlTableCell("th");
            htmlTableCell.InnerText = "Expression";
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTable.Rows.Add(htmlTableRow);


            // The database is read only when the server has at least one; otherwise the section is
            // the header row alone.
            if (server.Databases.Count > 0)
            {
                foreach (ModelRole role in server.Databases[DBName].Model.Roles)
                {
                    foreach(TablePermission tp in role.TablePermissions)
                    {
                        string RoleName = role.Name;
                        string TableName = tp.Name;
                        string Description = role.Description;
                        string Expression = tp.FilterExpression;

                        htmlTableRow = new HtmlTableRow();
                        htmlTableCell = new HtmlTableCell();
                        htmlTableCell.InnerText = RoleName;
                        htmlTableRow.Cells.Add(htmlTableCell);

                        htmlTableCell = new HtmlTableCell();
                        htmlTableCell.InnerText = TableName;
                        htmlTableRow.Cells.Add(htmlTableCell);

                        htmlTableCell = new HtmlTableCell();
                        htmlTableCell.InnerText = Description;
                        htmlTableRow.Cells.Add(htmlTableCell);

                        htmlTableCell = new HtmlTableCell();
                        // InnerText encodes the filter expression when rendered, so DAX comparison
                        // operators show as text.
                        htmlTableCell.InnerText = Expression;
                        htmlTableRow.Cells.Add(htmlTableCell);

                        htmlTable.Rows.Add(htmlTableRow);
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            HtmlTextWriter htw = new HtmlTextWriter(sw);

            htmlTable.RenderControl(htw);

            htmlOutput += RoleLabel + sb.ToString();
        }


        /// <summary>
        /// Colouring runs before the line-break swap because ColourMScript escapes &lt; and &gt;;
        /// doing it afterwards would turn the inserted br tags into visible text. Only \r\n pairs
        /// become breaks.
        /// </summary>
        private string ExportMBeautified(string M)
        {
            M = ColourMScript(M);

            M = M.Replace("\r\n", "<br></br>");
            string MLabel = "<hr></hr><br></br><h2><div>M (Power Query) Script:</div></h2><br></br>";
            string MScript = "<br></br><font face=\"verdana\" size=\"2\"><div>" + M + "</div></font><br></br>";
            
            return MLabel + MScript;
        }

        /// <summary>
        /// Colours an M script for HTML: strings red, comments green, library functions purple
        /// and keywords blue. Markup characters in the script are shown as text; line breaks are
        /// left as they are.
        /// </summary>
        private string ColourMScript(string M)
        {
            // & is escaped first so the entities made for < and > are not escaped again: "a<b"
            // gives "a&lt;b", whereas escaping & last would give "a&amp;lt;b".
            M = M.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            string[] functions = GetMFunctionsDefinitions();
            string regexMask, regExReplacement;

            //needs to be escaped what is between "", so that it will not apply formatting to anything in there
            regexMask = @"(""[\w,/,\\,:,\., .]*"")";
            // The pattern matches a double-quoted run of word characters, commas, slashes,
            // backslashes, colons, dots and spaces; a literal with any other character, such as a
            // hyphen or parenthesis, is left uncoloured.
            regExReplacement = "<font color=\"red\">$&</font>";
            M = Regex.Replace(M, regexMask, regExReplacement);


            /*  needs to be escaped what is in comments
                taken the solution of commenting block from https://stackoverflow.com/questions/13014947/regex-to-match-a-c-style-multiline-comment/36328890#36328890 
            */
            regexMask = @"(//(.)*)|(/\*((?!\*\\)|\w| |\~|\!|\@|\#|\$|\%|\^|\&|\*|\(|\)|_|\-|\+|\=|\<|\,|\>|\.|\?|\/|\:|\;|\""|\'|\{|\[|\}|\]|\||\\|\r\n)*\*/)";
            regExReplacement = "<font color=\"green\">$&</font>";
            M = Regex.Replace(M, regexMask, regExReplacement);


            //for each of Power BI functions found (ex TODAY), check name and colorize if matched
            //as a whole name, not as a part of a longer one (Text.Start in Text.StartsWith)
            foreach (string f in functions)
            {
                // Regex.Escape makes the dots in names literal, and the look-arounds forbid a word
                // character or dot on either side, so "Text.Start" is not coloured inside
                // "Text.StartsWith" or "MyText.Start".
                M = Regex.Replace(M, @"(?<![\w.])" + Regex.Escape(f) + @"(?![\w.])", "<font color=\"purple\">$&</font>");
            }

            // None of these keywords occurs as a whole word in the font tags added above (font,
            // color, red, green, purple), so this pass never matches inside markup already
            // inserted.
            string[] keywords = { "let", "in", "shared", "section", "true", "null", "type", "text", "date", "time", "any" };
            foreach (string k in keywords)
            {
                // \b limits a match to whole words and the match is case-sensitive, so "let" is
                // coloured but "Let" and "letter" are not.
                regexMask = @"(\b" + k + @"\b)";
                regExReplacement = "<font color=\"blue\">$&</font>";
                M = Regex.Replace(M, regexMask, regExReplacement);
            }

            return M;
        }
    }


}
