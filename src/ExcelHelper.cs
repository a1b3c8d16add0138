/*
 * Fills Aspose.Cells workbook templates with CYQ.Data MDataTable rows, then either streams the
 * workbook into the current web response or saves it under the application's upload folder. Each
 * export method follows the same sequence: open a template from a DownLoad folder, convert the
 * table to a DataTable named "DataTable" so the template can bind to that name, process one sheet,
 * clear the data source, then save. The sales-report variants also fill a second sheet from a
 * detail table. For the first sheet, they draw borders, colour positive numbers red, merge cells
 * and bold one cell, all around the last three data rows. ToExport wraps the web export and
 * returns a message with the row count.
 */
using Adf.Core.Entity;
using Aspose.Cells;
using CYQ.Data.Table;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.IO;

namespace CompanyServer
{
    /// <summary>
    /// excel导出实体
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// The class has no fields and all other members are static, so this constructor does
        /// nothing.
        /// </summary>
        public ExcelHelper()
        { }
       
        /// <summary>
        /// 站点内Excel导出
        /// </summary>
        /// <param name="datatable">mdatatable类型，要导出的数据</param>
        /// <param name="fileName">要导出的文件名,如abc.xls</param>
        /// <param name="title">Excel sheet 的可选标题</param>
        /// <param name="outName">要导出文件的绝对路径及文件名</param>
        public static void ToExcel(MDataTable datatable,  string fileName,string outName, string title = "")
        {
            WorkbookDesigner book = new WorkbookDesigner();
            // The template is resolved against the site root, so fileName must name a workbook
            // already present in the site's /DownLoad folder before book.Open reads it.
            string fileFullPath = HttpContext.Current.Server.MapPath("/DownLoad/" + fileName);//取得报表模板文件路径
            book.Open(fileFullPath);                                                   //打开报表模板文件
            DataTable dtResult = datatable.ToDataTable();                           //定向数据表

            Worksheet sheet = book.Workbook.Worksheets[0];               //目标sheet 
            // The designer binds data by table name, so the converted table is renamed to
            // "DataTable" before SetDataSource; the template has to refer to that name.
            dtResult.TableName = "DataTable";     //定向数据表名称
            book.SetDataSource(dtResult);                                //把定向数据表数据放入报表工作流中
            // Only sheet index 0 is filled from the table.
            book.Process(0, false);                                      //开始在定向数据表中取数据据
            // The title is written after processing, so it lands in cell A1 over whatever the
            // template left there.
            if (!string.IsNullOrEmpty(title))
            {
                sheet.Cells[0, 0].PutValue(title);
            }
            book.ClearDataSource();
            // Clearing the response and turning off buffering discards anything already written
            // for this request, so the workbook is the only body sent.
            HttpContext.Current.Response.Clear();                           //清缓冲字符流
            HttpContext.Current.Response.Buffer = false;
            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;   //设置输出编码
            HttpContext.Current.Response.Charset = "utf-8";                 //设置显示编码
            HttpContext.Current.Response.ContentType = "application/ms-excel";//设置输出文件类型为excel文件。 
            // outName becomes the download name, and ".xls" is appended regardless of the
            // template's extension, so a call from ToExport with an .xlsx template still sends a
            // name ending in .xls.
            var path = outName + ".xls";
            // SaveType.OpenInExcel together with the Response writes the workbook into the HTTP
            // response instead of to disk, so path here only names the download.
            book.Save(path, SaveType.OpenInExcel, FileFormatType.Default, HttpContext.Current.Response);//保存文件
            HttpContext.Current.Response.Flush();                           //输出缓冲字符流
            HttpContext.Current.Response.Close();                           //关闭输出流
            // After the flush and close, CompleteRequest skips the remaining pipeline events, so
            // callers must not write anything further to this response.
            HttpContext.Current.ApplicationInstance.CompleteRequest();      //结束请求，返回调用方
            

        }
        //导出excel
        public static ExeMsgInfo ToExport(MDataTable dtInfo, string fileName, string outName, string title = "")
        {
            ExeMsgInfo excInfo = null;
            // The minute-resolution stamp is appended to outName, so two exports in the same
            // minute get the same download name.
            string time = DateTime.Now.ToString("yyyy-MM-dd-HH-mm");
            // fileName is passed without extension and ".xlsx" is added here, so the template on
            // disk must be an .xlsx file.
            ToExcel(dtInfo, fileName+ ".xlsx", outName+time, title);
            // Doubled braces are literal braces in string.Format; with 12 rows the message is
            // {'Path':'','Msg':'共导出12条数据！'}, and Path is always empty. It is built after ToExcel
            // has already closed the response.
            string resMsg = string.Format("{{'Path':'{0}','Msg':'共导出{1}条数据！'}}", "", dtInfo.Rows.Count());
            // Code 100 is returned for every call; an exception from ToExcel propagates instead of
            // producing another code.
            excInfo = new ExeMsgInfo(100, resMsg);
            return excInfo;
        }



        //销售月报表导出
        public static void ToExcel(MDataTable Datatable, MDataTable Detail, string fileName,string outName, string title = "")
        {
            // A lower-cased search of the User-Agent header for "firefox" decides later how the
            // download name is built.
            bool IsFireFox = false;
            //判断浏览器

            if (HttpContext.Current.Request.ServerVariables["http_user_agent"].ToLower().IndexOf("firefox") != -1)
            {
                IsFireFox = true;
            }
            WorkbookDesigner book = new WorkbookDesigner();
            string fileFullPath = HttpContext.Current.Server.MapPath("/DownLoad/" + fileName);//取得报表模板文件路径
            book.Open(fileFullPath);                                                   //打开报表模板文件
            //如果datatable的行数大于0，导入
            if (Datatable.Rows.Count >= 0)
            {
                // A row count is never negative, so this block also runs for an empty summary
                // table; only the styling below needs at least one row.
                DataTable dtResult = Datatable.ToDataTable();                           //定向数据表
              

                dtResult.TableName = "DataTable";     //定向数据表名称
                Worksheet sheet = book.Workbook.Worksheets[0];               //目标sheet 
                book.SetDataSource(dtResult);                                //把定向数据表数据放入报表工作流中
                // Sheet 0 is filled from the summary table, with data rows starting at sheet row
                // index 3 (the fourth row), which is why every cell index below adds 3 to the data
                // row i.
                book.Process(0, false);                                             //开始在定向数据表中取数据据
                //列标题绘制
                if (dtResult.Rows.Count > 0)
                {
                    //红色格式
                    Style style1 = new Style();
                    // style1 is applied to positive numbers: red, centered, thin borders with a
                    // medium right edge.
                    style1.Font.Color = Color.Red;
                    style1.HorizontalAlignment = TextAlignmentType.Center;
                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    //黑体格式
                    Style style2 = new Style();
                    // style2 is the centered black style for the text pass; its borders are
                    // rewritten row by row below, so its state carries from one SetStyle call to
                    // the next.
                    style2.HorizontalAlignment = TextAlignmentType.Center;
                    style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                    style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                    style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    //文字加框
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        // The text pass covers columns 0 through Columns.Count-3, leaving the
                        // table's last two columns unstyled; with 8 columns that is columns 0 to
                        // 5.
                        for (int j = 0; j < dtResult.Columns.Count - 2; j++)
                        {
                            // With n data rows, i+3 equal to n, n+1 or n+2 means i is n-3, n-2 or
                            // n-1, the last three data rows, which get medium borders on every
                            // side. For n=10 that is sheet rows 10, 11 and 12. This test comes
                            // before the first-row test, so when n is 3 or less row 0 is treated
                            // as one of the last three.
                            if (i + 3 == dtResult.Rows.Count || i + 3 == dtResult.Rows.Count + 1 || i + 3 == dtResult.Rows.Count + 2)
                            {
                                // No reset follows, but once i reaches the last three rows every
                                // remaining iteration also lands here, so the medium borders stay
                                // until the loop ends.
                                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Medium;
                                book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style2);
                            }
                            else if (i == 0)
                            {

                                // The first data row gets a medium top edge; the style is then put
                                // back to a thin top so the middle rows get the normal grid.
                                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                                book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style2);
                                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                            }
                            else
                            {
                                // Middle rows reuse style2 as left by the first-row reset: thin
                                // lines with a medium right edge.
                                book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style2);
                            }
                        }

                    }
                    //数字加框
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        // The number pass covers columns 3 through Columns.Count-4; with 10
                        // columns that is 3 to 6. Only cells whose text parses as a double above
                        // zero are restyled. Zero, negative, empty or non-numeric cells keep the
                        // black style from the text pass.
                        for (int j = 3; j < dtResult.Columns.Count - 3; j++)
                        {

                            if (double.TryParse(dtResult.Rows[i][j].ToString(), out double number) && number > 0)
                            {

                                // The same last-three-rows and first-row border rules as the text
                                // pass, applied to the red style.
                                if (i + 3 == dtResult.Rows.Count || i + 3 == dtResult.Rows.Count + 1 || i + 3 == dtResult.Rows.Count + 2)
                                {
                                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Medium;
                                    book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style1);
                                }
                                else if (i == 0)
                                {

                                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                                    book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style1);
                                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                                }
                                else
                                {
                                    book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style1);
                                }
                            }

                        }

                    }
                    //合计加粗
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 2, 1, 1, 2);
                    // Together with the merge just above, these join columns B:C and D:E (start
                    // columns 1 and 3, one row by two columns) on sheet rows n, n+1 and n+2, the
                    // last three data rows; for n=10 that is rows 10 to 12.
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 1, 1, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2, 1, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 2, 3, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 1, 3, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2, 3, 1, 2);

                    // The title reaches A1 only when the summary has rows, because this sits
                    // inside the row-count check.
                    if (!string.IsNullOrEmpty(title))
                    {
                        sheet.Cells[0, 0].PutValue(title);
                    }

                    // Column 5 of each row is written back as a number when its text parses, so
                    // the sheet holds a numeric value instead of text. The cell and value do not
                    // depend on j, so the same write repeats for each j.
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        for (int j = 0; j < dtResult.Columns.Count - 2; j++)
                        {
                                if (double.TryParse(dtResult.Rows[i][5].ToString(), out double number))
                                {
                                    sheet.Cells[i + 3, 5].PutValue(number);
                                }
                        }
                    }
                    // By now style2 carries the medium borders left by the last row, because for
                    // any n of at least 1 the row i=n-1 always meets i+3 == n+2. Cell A of the
                    // last data row (sheet row n+2, row 12 for n=10) therefore ends up bold,
                    // centered and boxed in medium lines.
                    style2.Font.IsBold = true;
                    sheet.Cells[dtResult.Rows.Count + 2, 0].SetStyle(style2);
                }
                // Clearing before the detail table is bound keeps the two tables apart, since both
                // use the same name on the same designer.
                book.ClearDataSource();
            }

            //明细报表绘制
            if (Detail.Rows.Count >= 0)
            {
                // The detail table fills sheet index 1 under the same "DataTable" name, so the
                // template needs a second sheet.
                DataTable dtDetail = Detail.ToDataTable();                           //定向数据表

                dtDetail.TableName = "DataTable";     //定向数据表名称
                Worksheet sheet = book.Workbook.Worksheets[1];                   //目标sheet 
                book.SetDataSource(dtDetail);                                //把定向数据表数据放入报表工作流中
                // Only sheet index 1 is processed here; sheet 0 keeps the summary and styling
                // already applied.
                book.Process(1, false);                                             //开始在定向数据表中取数据据

                book.ClearDataSource();
            }
            // The response is reset the same way as in the single-sheet export before the workbook
            // is written into it.
            HttpContext.Current.Response.Clear();                           //清缓冲字符流
            HttpContext.Current.Response.Buffer = false;
            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;   //设置输出编码
            HttpContext.Current.Response.Charset = "utf-8";                 //设置显示编码
            HttpContext.Current.Response.ContentType = "application/ms-excel";//设置输出文件类型为excel文件。 
            // This value is replaced in both branches below.
            var path = HttpUtility.UrlEncode(outName, System.Text.Encoding.UTF8)+".xls";
           
          
            // Firefox receives the raw outName with no stamp. Other browsers get outName
            // URL-encoded as UTF-8 plus a second-resolution stamp, so a non-ASCII name such as 销售
            // is sent percent-escaped.
            if (IsFireFox)
            {
                path = outName+".xls";
            }
            else
            {
                path = HttpUtility.UrlEncode(outName, System.Text.Encoding.UTF8) + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".xls";
            }
            // As in the single-sheet export, the workbook is written into the response and path
            // only names the download.
            book.Save(path, SaveType.OpenInExcel, FileFormatType.Default, HttpContext.Current.Response);//保存文件
            HttpContext.Current.Response.Flush();                           //输出缓冲字符流
            HttpContext.Current.Response.Close();                           //关闭输出流
            // Response.End ends the request by aborting the current thread, so no code after the
            // call site runs for this request.
            HttpContext.Current.Response.End();
        }
        //部分列生成新excel文档
        public static void ToSaveExcel(MDataTable Datatable,string fileName, string outName, string title, ref string fileToSave)
        {
            // This is the summary-sheet half of the sales report without a web request: the
            // template is read from DownLoad under the startup directory of the Windows Forms
            // application, and the result is written to disk.
            WorkbookDesigner book = new WorkbookDesigner();
            string fileFullPath = System.Windows.Forms.Application.StartupPath + "/DownLoad/" + fileName;//取得报表模板文件路径
            book.Open(fileFullPath);                                                   //打开报表模板文件
            //如果datatable的行数大于0，导入
            if (Datatable.Rows.Count >= 0)
            {
                // As in the sales report, this block runs even for zero rows; the styling inside
                // needs at least one.
                DataTable dtResult = Datatable.ToDataTable();                           //定向数据表


                dtResult.TableName = "DataTable";     //定向数据表名称
                Worksheet sheet = book.Workbook.Worksheets[0];               //目标sheet 
                book.SetDataSource(dtResult);                                //把定向数据表数据放入报表工作流中
                // The layout matches the sales report, with data from sheet row index 3 styled by
                // the text and number passes below.
                book.Process(0, false);                                             //开始在定向数据表中取数据据
                                                                                    //列标题绘制
                if (dtResult.Rows.Count > 0)
                {
                    //红色格式
                    Style style1 = new Style();
                    style1.Font.Color = Color.Red;
                    style1.HorizontalAlignment = TextAlignmentType.Center;
                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    //黑体格式
                    Style style2 = new Style();
                    style2.HorizontalAlignment = TextAlignmentType.Center;
                    style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                    style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                    style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    //文字加框
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        for (int j = 0; j < dtResult.Columns.Count - 2; j++)
                        {
                            // The last three data rows (i from n-3 to n-1) get medium borders on
                            // every side, and the first row gets a medium top; the same tracing as
                            // the sales report applies.
                            if (i + 3 == dtResult.Rows.Count || i + 3 == dtResult.Rows.Count + 1 || i + 3 == dtResult.Rows.Count + 2)
                            {
                                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Medium;
                                book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style2);
                            }
                            else if (i == 0)
                            {

                                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                                book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style2);
                                style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                                style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                            }
                            else
                            {
                                book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style2);
                            }
                        }

                    }
                    //数字加框
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        for (int j = 3; j < dtResult.Columns.Count - 3; j++)
                        {

                            // Only values parsing as a double greater than zero turn red.
                            if (double.TryParse(dtResult.Rows[i][j].ToString(), out double number) && number > 0)
                            {

                                if (i + 3 == dtResult.Rows.Count || i + 3 == dtResult.Rows.Count + 1 || i + 3 == dtResult.Rows.Count + 2)
                                {
                                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Medium;
                                    book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style1);
                                }
                                else if (i == 0)
                                {

                                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                                    book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style1);
                                    style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                                    style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Medium;
                                    style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                                    style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                                }
                                else
                                {
                                    book.Workbook.Worksheets[0].Cells[i + 3, j].SetStyle(style1);
                                }
                            }

                        }

                    }
                    //合计加粗
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 2, 1, 1, 2);
                    // With the merge above, B:C and D:E are joined on sheet rows n to n+2.
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 1, 1, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2, 1, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 2, 3, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2 - 1, 3, 1, 2);
                    sheet.Cells.Merge(dtResult.Rows.Count + 2, 3, 1, 2);
                    // The title is written only when the table has rows.
                    if (!string.IsNullOrEmpty(title))
                    {
                        sheet.Cells[0, 0].PutValue(title);
                    }

                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        for (int j = 0; j < dtResult.Columns.Count - 2; j++)
                        {
                            // Column 5 is stored as a number when it parses; the value does not
                            // depend on j.
                            if (double.TryParse(dtResult.Rows[i][5].ToString(), out double number))
                            {
                                sheet.Cells[i + 3, 5].PutValue(number);
                            }
                        }
                    }
                    // style2 still holds the medium borders from the last row, so cell A of sheet
                    // row n+2 becomes bold and boxed.
                    style2.Font.IsBold = true;
                    sheet.Cells[dtResult.Rows.Count + 2, 0].SetStyle(style2);
                }
                book.ClearDataSource();
            }
            // fileToSave is handed back through ref. If outName is longer than five characters,
            // the name is its first five characters plus a yyyyMMddHHmmss stamp, URL-encoded;
            // otherwise it is outName plus the stamp, not encoded. For "MonthlyReport" it becomes
            // "Month" plus the 14-digit stamp plus ".xls".
            if (outName.Length > 5)
            {
                fileToSave = HttpUtility.UrlEncode((outName.Substring(0,5)) + DateTime.Now.ToString("yyyyMMddHHmmss"), System.Text.Encoding.UTF8) + ".xls";
            }
            else
            {
                fileToSave = outName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
            }
            
            // The file goes to the upload folder under the startup directory, and the caller finds
            // it by the fileToSave it got back.
            book.Save(Application.StartupPath + "/upload/" + fileToSave, FileFormatType.Default);//保存文件

        }

        //全部列生成新excel文档
        public static void ToSaveExcel2(MDataTable Datatable, string fileName, string outName, string title, ref string fileToSave)
        {
            // Fills sheet 0 with every column and no styling or merges, and writes the title
            // whenever one is given, even for an empty table.
            WorkbookDesigner book = new WorkbookDesigner();
            string fileFullPath = Application.StartupPath + "/DownLoad/" + fileName;//取得报表模板文件路径
            book.Open(fileFullPath);                                                   //打开报表模板文件
            DataTable dtResult = Datatable.ToDataTable();                           //定向数据表
            dtResult.TableName = "DataTable";     //定向数据表名称
            Worksheet sheet = book.Workbook.Worksheets[0];               //目标sheet 
            book.SetDataSource(dtResult);                                //把定向数据表数据放入报表工作流中
            book.Process(0, false);                                             //开始在定向数据表中取数据据
            if (!string.IsNullOrEmpty(title))
            {
                sheet.Cells[0, 0].PutValue(title);
            }
            book.ClearDataSource();
            // The same naming rule as ToSaveExcel; "Sales" has exactly five characters, so it
            // takes the unencoded branch and becomes "Sales" plus the stamp plus ".xls".
            if (outName.Length > 5)
            {
                fileToSave = HttpUtility.UrlEncode((outName.Substring(0, 5)) + DateTime.Now.ToString("yyyyMMddHHmmss"), System.Text.Encoding.UTF8) + ".xls";
            }
            else
            {
                fileToSave = outName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
            }
            
            // The result is saved under upload beside the startup directory, and its name is
            // returned through fileToSave.
            book.Save(Application.StartupPath + "/upload/" + fileToSave, FileFormatType.Default);//保存文件


        }
        /// <summary>
        /// Combines the two-sheet fill of the sales report with the disk save of ToSaveExcel. No
        /// styling is applied, and the title is written to sheet 0 whenever one is given, even for
        /// an empty summary.
        /// </summary>
        public static void ToExcelmian(MDataTable Datatable, MDataTable Detail, string fileName, string outName, ref string fileToSave,string title = "")
        {
            WorkbookDesigner book = new WorkbookDesigner();
            string fileFullPath = Application.StartupPath + "/DownLoad/" + fileName;//取得报表模板文件路径
            book.Open(fileFullPath);                                                   //打开报表模板文件
            //如果datatable的行数大于0，导入
            if (Datatable.Rows.Count >= 0)
            {
                DataTable dtResult = Datatable.ToDataTable();                           //定向数据表


                dtResult.TableName = "DataTable";     //定向数据表名称
                Worksheet sheet = book.Workbook.Worksheets[0];               //目标sheet 
                book.SetDataSource(dtResult);                                //把定向数据表数据放入报表工作流中
                book.Process(0, false);                                             //开始在定向数据表中取数据据
                if (!string.IsNullOrEmpty(title))
                {
                    sheet.Cells[0, 0].PutValue(title);
                }
                // Clearing here lets the detail table bind under the same "DataTable" name.
                book.ClearDataSource();
            }

            //明细报表绘制
            if (Detail.Rows.Count >= 0)
            {
                // The detail table fills sheet index 1, so the template needs a second sheet.
                DataTable dtDetail = Detail.ToDataTable();                           //定向数据表

                dtDetail.TableName = "DataTable";     //定向数据表名称
                Worksheet sheet = book.Workbook.Worksheets[1];                   //目标sheet 
                book.SetDataSource(dtDetail);                                //把定向数据表数据放入报表工作流中
                book.Process(1, false);                                             //开始在定向数据表中取数据据
               
                book.ClearDataSource();
            }
            // The name follows the same five-character and timestamp rule as ToSaveExcel.
            if (outName.Length > 5)
            {
                fileToSave = HttpUtility.UrlEncode((outName.Substring(0, 5)) + DateTime.Now.ToString("yyyyMMddHHmmss"), System.Text.Encoding.UTF8) + ".xls";
            }
            else
            {
                fileToSave = outName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
            }

            // The workbook is written to upload under the startup directory rather than to any
            // response.
            book.Save(Application.StartupPath + "/upload/" + fileToSave, FileFormatType.Default);//保存文件
        }
    }
}
