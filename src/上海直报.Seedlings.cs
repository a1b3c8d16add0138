/*
 * Scans every report_standard row that names a second or third disease code and, for each
 * school-level or class-level standard, counts students whose new-case absence details inside the
 * standard's day window match the standard's disease codes exactly three times (both extra codes
 * set) or exactly two times (otherwise). A school, or a grade and class, whose qualifying-student
 * count reaches StandardPeoples gets one Report_Seedling row per day, and only if one of its
 * qualifying students was absent today. Each inserted Report_Seedling row is followed by
 * report_seedlingcases rows that copy the matching absence records and share its GUID
 * SeedlingCode. Every read and write goes through one MAction that ResetTable re-points first, and
 * every value spliced into SQL passes through SqlText or SqlNumber.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Web;
using System.Net.Sockets;
using CYQ.Data;
using CYQ.Data.Table;
using CYQ.Data.Tool;
using System.Security.Cryptography;
using System.IO.Compression;
using System.ServiceModel;
using Aspose.Cells;
using System.Diagnostics.Eventing.Reader;


namespace CompanyServer
{
    public partial class 上海直报 : Form
    {
        /// <summary>
        /// Turns a value into text that can sit between single quotes in the SQL built below. Every
        /// free-text standard or school value is passed through here before it is concatenated.
        /// </summary>
        private static string SqlText(string value)
        {
            // A null becomes the empty string, and each single quote is doubled, so a value like
            // O'Neil becomes O''Neil and stays inside its quoted literal.
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Lets a value into the SQL text unquoted only if it reads as a number; anything else is
        /// replaced by the empty string.
        /// </summary>
        private static string SqlNumber(string value)
        {
            // Receives the parsed value. Only the success flag matters here; the original text is
            // what goes into the SQL.
            double number;
            // Parsing uses the invariant culture with NumberStyles.Float, so signs, a decimal
            // point and an exponent are accepted but thousands separators are not. " 3 " returns
            // "3", "abc" returns "", and a null fails TryParse and returns "" before Trim is
            // reached. With StandardDay empty the window test below reads "<=-1", which only
            // matches absence dates after today.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? value.Trim() : "";
        }

        /// <summary>
        /// Detects threshold breaches for the configured standards and records them, with their
        /// case lists, in Report_Seedling and report_seedlingcases. It takes no arguments, returns
        /// nothing and relies on the form's con connection.
        /// </summary>
        public void seleseedling()
        {
            // One MAction serves the whole method. Each ResetTable changes the table or SQL text
            // it targets, so every Select, Set and Insert below must come after the ResetTable
            // that matches it.
            using (MAction mact = new MAction("report_standard", con))
            {
                // Only standards with a non-empty DiseaseCode2 or DiseaseCode3 are loaded;
                // standards that list only DiseaseCode are never checked here. A null result is
                // replaced by an empty table, so the loop then simply does nothing.
                MDataTable lastdt = mact.Select(" isnull(DiseaseCode2,'') !='' or isnull(DiseaseCode3,'') !='' ") ?? new MDataTable();
                // The standard rows are read into lastdt before the loop starts, so later
                // ResetTable calls on mact do not change what this loop walks over.
                foreach (MDataRow oneRow in lastdt.Rows)
                {
                    // Missing or null columns fall back to the empty-string default. All values
                    // are kept as strings, including the day window and head-count threshold that
                    // SqlNumber later checks.
                    string StandardCode = oneRow.Get<string>("StandardCode", "");
                    string StandardName = oneRow.Get<string>("StandardName", "");
                    string DiseaseCode = oneRow.Get<string>("DiseaseCode", "");
                    string StandardType = oneRow.Get<string>("StandardType", "");
                    string StandardDay = oneRow.Get<string>("StandardDay", "");
                    string StandardPeoples = oneRow.Get<string>("StandardPeoples", "");
                    string StandardTypeName = oneRow.Get<string>("StandardTypeName", "");
                    string ThresholdCondition = oneRow.Get<string>("ThresholdCondition", "");
                    string ThresholdCriteria = oneRow.Get<string>("ThresholdCriteria", "");
                    string sType = oneRow.Get<string>("sType", "");
                    string DiseaseCode2 = oneRow.Get<string>("DiseaseCode2", "");
                    string DiseaseCode3 = oneRow.Get<string>("DiseaseCode3", "");
                    string StandardOrder = oneRow.Get<string>("StandardOrder", "");

                    // The school-level standard (校级) is matched by exact string. Any StandardType
                    // other than this value or the class-level one (班级) below is skipped.
                    if (StandardType == "校级")//学校
                    {
                        // Both extra codes set means a student must have exactly three matching
                        // detail rows; otherwise the count required below drops to exactly two.
                        if (!string.IsNullOrEmpty(DiseaseCode2) && !string.IsNullOrEmpty(DiseaseCode3))
                        {
                            // The inner query groups matching new-case (新发) detail rows per
                            // student and keeps students with exactly three of them; the outer
                            // query counts those students per school as allcount. The window keeps
                            // rows where DATEDIFF(DAY, AbsenceDate, today) is at most StandardDay
                            // minus 1: with StandardDay 3 that is 0, 1 or 2, i.e. today and the
                            // two days before, plus any future-dated rows.
                            string sql = "  select SchoolCode,COUNT(1) as 'allcount' from (\r\n" +
                                                "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 --在这区间内最近的几天\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=3\r\n" +
                                                ")x001 group by SchoolCode\r\n";
                            // From here mact reads from the grouped SQL text rather than from a
                            // table.
                            mact.ResetTable(sql);
                            // Keeps only schools whose qualifying-student count reaches
                            // StandardPeoples: with StandardPeoples 5, a school with allcount 6
                            // passes and one with 4 does not. A null result becomes an empty
                            // table.
                            MDataTable schools = mact.Select(" allcount >=" + SqlNumber(StandardPeoples)) ?? new MDataTable();
                            // The qualifying schools are already held in memory, so mact can be
                            // re-pointed at other tables inside this loop.
                            foreach (MDataRow schoolRow in schools.Rows)
                            {
                                // allcount is the number of students counted for this school
                                // across the whole window; it is stored later as DiseaseNumber.
                                int allcount = schoolRow.Get<int>("allcount", 0);
                                string SchoolCode = schoolRow.Get<string>("SchoolCode", "");
                                // The school's descriptive fields must be fetched before mact is
                                // re-pointed at the duplicate check.
                                mact.ResetTable("Report_School");
                                // A matching Report_School row must exist; Rows[0] on an empty
                                // result throws and ends the whole run. Its contact and location
                                // fields are copied into the new Report_Seedling row.
                                MDataRow myschool = mact.Select("SchoolCode='" + SqlText(SchoolCode) + "'").Rows[0];

                                // Duplicate check: a Report_Seedling row already created today for
                                // this standard and school stops a second one. The test compares
                                // CreateDate, which is written from the local DateTime.Now, with
                                // the database server's GETDATE() day.
                                string sql_myjl = "select * from dbo.Report_Seedling where  DATEDIFF(DAY,CreateDate,GETDATE())=0 and StandardCode= '" + SqlText(StandardCode) + "' and SchoolCode='" + SqlText(SchoolCode) + "'";
                                mact.ResetTable(sql_myjl);
                                // Only the row count matters here; the rows themselves are not
                                // used.
                                int jl_count = mact.Select().Rows.Count;
                                // Runs only when no record exists yet today for this standard and
                                // school, so running the check several times on one day yields at
                                // most one record each.
                                if (!(jl_count > 0))
                                {
                                    // Same per-student test as above but limited to this school
                                    // and to AbsenceDate equal to today's date, formatted as
                                    // yyyy-mm-dd by style 120. An alert is raised only if at least
                                    // one qualifying student has a matching absence dated today.
                                    string sql_ab = "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and AbsenceDate= CONVERT(varchar(10),GETDATE(),120)  and SchoolCode='" + SqlText(SchoolCode) + "'\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=3";
                                    mact.ResetTable(sql_ab);
                                    // Any row at all is enough; if none of today's absences meet
                                    // the count rule, no record is written even though the window
                                    // total reached the threshold.
                                    if (mact.Select().Rows.Count > 0)
                                    {
                                        // This GUID is the key of the new record and also the link
                                        // written into each case row below, so it must be created
                                        // before either insert.
                                        string SeedlingCode = Guid.NewGuid().ToString();
                                        // Switches mact to the record table; the Set calls that
                                        // follow fill one pending row that Insert writes.
                                        mact.ResetTable("Report_Seedling");
                                        mact.Set("SeedlingCode", SeedlingCode);
                                        mact.Set("DiseaseCode", DiseaseCode);
                                        mact.Set("SeedlingClaim", StandardName);
                                        // SeedlingName gets the disease code, while SeedlingClaim
                                        // above gets the standard's name.
                                        mact.Set("SeedlingName", DiseaseCode);
                                        mact.Set("StandardTypeName", StandardTypeName);
                                        mact.Set("SchoolCode", SchoolCode);
                                        // These school fields come from the Report_School row read
                                        // before the duplicate check; a missing column is stored
                                        // as an empty string.
                                        mact.Set("SchoolNumber", myschool.Get<string>("SchoolNumber", ""));
                                        mact.Set("SchoolName", myschool.Get<string>("SchoolName", ""));
                                        mact.Set("CityName", myschool.Get<string>("CityName", ""));
                                        mact.Set("CountyName", myschool.Get<string>("CountyName", ""));
                                        mact.Set("CommunityName", myschool.Get<string>("CommunityName", ""));
                                        mact.Set("StandardType", StandardType);
                                        mact.Set("StandardDay", StandardDay);
                                        mact.Set("StandardPeoples", StandardPeoples);
                                        mact.Set("StandardOrder", StandardOrder);
                                        mact.Set("ThresholdCondition", ThresholdCondition);
                                        mact.Set("ThresholdCriteria", ThresholdCriteria);
                                        mact.Set("Contacts", myschool.Get<string>("Contacts", ""));
                                        mact.Set("ContactsPhone", myschool.Get<string>("ContactsPhone", ""));
                                        // Stores the window-wide student count for the school, not
                                        // the number of students absent today.
                                        mact.Set("DiseaseNumber", allcount);
                                        // CreateDate is what the duplicate check matches on a
                                        // later run the same day.
                                        mact.Set("CreateDate", DateTime.Now);
                                        // The new record starts with ResultStatues "0" and
                                        // IsAccord "是"; both literals are written as they stand.
                                        mact.Set("ResultStatues", "0");
                                        mact.Set("IsAccord", "是");
                                        // StandardCode is stored so the duplicate check can find
                                        // this record again by standard and school.
                                        mact.Set("StandardCode", StandardCode);
                                        mact.Set("sType", sType);
                                        mact.Set("DiseaseCode2", DiseaseCode2);
                                        mact.Set("DiseaseCode3", DiseaseCode3);
                                        // Writes the record. The case rows below are inserted
                                        // separately and are not wrapped in a transaction with it.
                                        mact.Insert();
                                        //病例明细表 
                                        string sql_patientlist = "select b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode,COUNT(1)alcount \r\n"
                                       + "from report_absencedetail a inner join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n"
                                       + "where  (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n"
                                       + "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 and SchoolCode='" + SqlText(SchoolCode) + "' and Casenature='新发' --在这区间内最近的几天\r\n"
                                       + "group by b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode\r\n"
                                       + "having COUNT(1)=3";
                                        // Lists the matching absence records for this school over
                                        // the same window and the same exactly-three rule, now
                                        // grouped per absence record with all its detail columns
                                        // so each can be copied as a case row. This query uses an
                                        // inner join, so absence details without a matching
                                        // Report_Student_Absence row are left out.
                                        mact.ResetTable(sql_patientlist);
                                        // A null result becomes an empty table, which leaves the
                                        // record with no case rows.
                                        MDataTable last_patientlist = mact.Select() ?? new MDataTable();
                                        // Each grouped absence record becomes one
                                        // report_seedlingcases row.
                                        foreach (MDataRow dr in last_patientlist.Rows)
                                        {
                                            // mact must be re-pointed on every pass, because
                                            // Insert leaves it on the same table but the next row
                                            // needs fresh values.
                                            mact.ResetTable("report_seedlingcases");
                                            // Each case row gets its own GUID, and SeedlingCode
                                            // ties it back to the record inserted above.
                                            mact.Set("SeedlingCasesCode", Guid.NewGuid().ToString());
                                            mact.Set("SeedlingCode", SeedlingCode);
                                            mact.Set("AbsenceCode", dr.Get<string>("AbsenceCode", ""));
                                            mact.Set("SchoolCode", dr.Get<string>("SchoolCode", ""));
                                            // The date is read as a string and passed on as such;
                                            // the target column receives that text.
                                            mact.Set("AbsenceDate", dr.Get<string>("AbsenceDate", ""));
                                            mact.Set("Grade", dr.Get<string>("Grade", ""));
                                            mact.Set("Class", dr.Get<string>("Class", ""));
                                            mact.Set("OtherGrade", dr.Get<string>("OtherGrade", ""));
                                            mact.Set("Gender", dr.Get<string>("Gender", ""));
                                            mact.Set("StudentName", dr.Get<string>("StudentName", ""));
                                            mact.Set("Age", dr.Get<string>("Age", ""));
                                            mact.Set("Casenature", dr.Get<string>("Casenature", ""));
                                            mact.Set("CaseStatus", dr.Get<string>("CaseStatus", ""));
                                            mact.Set("Remark", dr.Get<string>("Remark", ""));
                                            mact.Set("AbsenceNumber", dr.Get<string>("AbsenceNumber", ""));
                                            mact.Set("Disease", dr.Get<string>("Disease", ""));
                                            // The target column names here and for OtherSymptom
                                            // and OtherHurt are spelled OrthrDisease,
                                            // OrtherSymptom and OrtherHurt; they must stay as
                                            // written to match the report_seedlingcases columns.
                                            mact.Set("OrthrDisease", dr.Get<string>("OtherDisease", ""));
                                            mact.Set("Symptom", dr.Get<string>("Symptom", ""));
                                            mact.Set("OrtherSymptom", dr.Get<string>("OtherSymptom", ""));
                                            mact.Set("Hurt", dr.Get<string>("Hurt", ""));
                                            mact.Set("OrtherHurt", dr.Get<string>("OtherHurt", ""));
                                            mact.Set("Degree", dr.Get<string>("Degree", ""));
                                            mact.Set("ReprotCode", dr.Get<string>("ReprotCode", ""));
                                            // CreateDate here is the absence record's own value,
                                            // not the record's creation time.
                                            mact.Set("CreateDate", dr.Get<string>("CreateDate", ""));
                                            mact.Set("CreateUserCode", dr.Get<string>("CreateUserCode", ""));
                                            mact.Set("ModifyDate", dr.Get<string>("ModifyDate", ""));
                                            mact.Set("ModifyUserCode", dr.Get<string>("ModifyUserCode", ""));
                                            // One insert per absence record; a failure part-way
                                            // leaves the Report_Seedling row and the case rows
                                            // already written.
                                            mact.Insert();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same school-level grouping as the three-code branch, but a student
                            // qualifies with exactly two matching detail rows. The empty code is
                            // still placed in the OR list, so detail rows whose DiseaseCode is the
                            // empty string also match.
                            string sql = "  select SchoolCode,COUNT(1) as 'allcount' from (\r\n" +
                                                "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 --在这区间内最近的几天\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=2\r\n" +
                                                ")x001 group by SchoolCode\r\n";
                            // mact now reads from the two-match grouping text.
                            mact.ResetTable(sql);
                            // Keeps schools whose two-match student count reaches StandardPeoples;
                            // a null result becomes an empty table.
                            MDataTable schools = mact.Select(" allcount >=" + SqlNumber(StandardPeoples)) ?? new MDataTable();
                            foreach (MDataRow schoolRow in schools.Rows)
                            {
                                // Window-wide count of two-match students for this school, saved
                                // later as DiseaseNumber.
                                int allcount = schoolRow.Get<int>("allcount", 0);
                                string SchoolCode = schoolRow.Get<string>("SchoolCode", "");
                                mact.ResetTable("Report_School");
                                // As above, a Report_School row must exist or Rows[0] throws.
                                MDataRow myschool = mact.Select("SchoolCode='" + SqlText(SchoolCode) + "'").Rows[0];

                                // Same per-day duplicate check as the three-code branch: standard
                                // and school on today's server date.
                                string sql_myjl = "select * from dbo.Report_Seedling where  DATEDIFF(DAY,CreateDate,GETDATE())=0 and StandardCode= '" + SqlText(StandardCode) + "' and SchoolCode='" + SqlText(SchoolCode) + "'";
                                mact.ResetTable(sql_myjl);
                                int jl_count = mact.Select().Rows.Count;
                                // Only a school with no record yet today goes on.
                                if (!(jl_count > 0))
                                {
                                    // Today-only test for this school with the two-match rule; a
                                    // record is written only if it returns a row.
                                    string sql_ab = "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and AbsenceDate= CONVERT(varchar(10),GETDATE(),120)  and SchoolCode='" + SqlText(SchoolCode) + "'\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=2";
                                    mact.ResetTable(sql_ab);
                                    // An empty result means no qualifying student was absent
                                    // today, so nothing is written for this school.
                                    if (mact.Select().Rows.Count > 0)
                                    {
                                        // New record key, reused as the link on each case row.
                                        string SeedlingCode = Guid.NewGuid().ToString();
                                        // The record fields below match the three-code branch;
                                        // only the count rule differs.
                                        mact.ResetTable("Report_Seedling");
                                        mact.Set("SeedlingCode", SeedlingCode);
                                        mact.Set("DiseaseCode", DiseaseCode);
                                        mact.Set("SeedlingClaim", StandardName);
                                        mact.Set("SeedlingName", DiseaseCode);
                                        mact.Set("StandardTypeName", StandardTypeName);
                                        mact.Set("SchoolCode", SchoolCode);
                                        mact.Set("SchoolNumber", myschool.Get<string>("SchoolNumber", ""));
                                        mact.Set("SchoolName", myschool.Get<string>("SchoolName", ""));
                                        mact.Set("CityName", myschool.Get<string>("CityName", ""));
                                        mact.Set("CountyName", myschool.Get<string>("CountyName", ""));
                                        mact.Set("CommunityName", myschool.Get<string>("CommunityName", ""));
                                        mact.Set("StandardType", StandardType);
                                        mact.Set("StandardDay", StandardDay);
                                        mact.Set("StandardPeoples", StandardPeoples);
                                        mact.Set("StandardOrder", StandardOrder);
                                        mact.Set("ThresholdCondition", ThresholdCondition);
                                        mact.Set("ThresholdCriteria", ThresholdCriteria);
                                        mact.Set("Contacts", myschool.Get<string>("Contacts", ""));
                                        mact.Set("ContactsPhone", myschool.Get<string>("ContactsPhone", ""));
                                        // Two-match student count for the whole window.
                                        mact.Set("DiseaseNumber", allcount);
                                        mact.Set("CreateDate", DateTime.Now);
                                        mact.Set("ResultStatues", "0");
                                        mact.Set("IsAccord", "是");
                                        mact.Set("StandardCode", StandardCode);
                                        mact.Set("sType", sType);
                                        mact.Set("DiseaseCode2", DiseaseCode2);
                                        mact.Set("DiseaseCode3", DiseaseCode3);
                                        // Writes the record before its case rows, so the link
                                        // value already exists in Report_Seedling.
                                        mact.Insert();
                                        //病例明细表 
                                        string sql_patientlist = "select b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode,COUNT(1)alcount \r\n"
                                       + "from report_absencedetail a inner join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n"
                                       + "where  (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n"
                                       + "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 and SchoolCode='" + SqlText(SchoolCode) + "' and Casenature='新发' --在这区间内最近的几天\r\n"
                                       + "group by b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode\r\n"
                                       + "having COUNT(1)=2";
                                        // Absence records for this school in the window with
                                        // exactly two matching detail rows, grouped with their
                                        // full detail columns for copying.
                                        mact.ResetTable(sql_patientlist);
                                        // A null result becomes an empty table and the record
                                        // keeps no case rows.
                                        MDataTable last_patientlist = mact.Select() ?? new MDataTable();
                                        // One case row per grouped absence record.
                                        foreach (MDataRow dr in last_patientlist.Rows)
                                        {
                                            // Re-pointed each pass before the row's values are
                                            // set.
                                            mact.ResetTable("report_seedlingcases");
                                            mact.Set("SeedlingCasesCode", Guid.NewGuid().ToString());
                                            mact.Set("SeedlingCode", SeedlingCode);
                                            mact.Set("AbsenceCode", dr.Get<string>("AbsenceCode", ""));
                                            mact.Set("SchoolCode", dr.Get<string>("SchoolCode", ""));
                                            mact.Set("AbsenceDate", dr.Get<string>("AbsenceDate", ""));
                                            mact.Set("Grade", dr.Get<string>("Grade", ""));
                                            mact.Set("Class", dr.Get<string>("Class", ""));
                                            mact.Set("OtherGrade", dr.Get<string>("OtherGrade", ""));
                                            mact.Set("Gender", dr.Get<string>("Gender", ""));
                                            mact.Set("StudentName", dr.Get<string>("StudentName", ""));
                                            mact.Set("Age", dr.Get<string>("Age", ""));
                                            mact.Set("Casenature", dr.Get<string>("Casenature", ""));
                                            mact.Set("CaseStatus", dr.Get<string>("CaseStatus", ""));
                                            mact.Set("Remark", dr.Get<string>("Remark", ""));
                                            mact.Set("AbsenceNumber", dr.Get<string>("AbsenceNumber", ""));
                                            mact.Set("Disease", dr.Get<string>("Disease", ""));
                                            // Target column names OrthrDisease, OrtherSymptom and
                                            // OrtherHurt are used as the table defines them.
                                            mact.Set("OrthrDisease", dr.Get<string>("OtherDisease", ""));
                                            mact.Set("Symptom", dr.Get<string>("Symptom", ""));
                                            mact.Set("OrtherSymptom", dr.Get<string>("OtherSymptom", ""));
                                            mact.Set("Hurt", dr.Get<string>("Hurt", ""));
                                            mact.Set("OrtherHurt", dr.Get<string>("OtherHurt", ""));
                                            mact.Set("Degree", dr.Get<string>("Degree", ""));
                                            mact.Set("ReprotCode", dr.Get<string>("ReprotCode", ""));
                                            mact.Set("CreateDate", dr.Get<string>("CreateDate", ""));
                                            mact.Set("CreateUserCode", dr.Get<string>("CreateUserCode", ""));
                                            mact.Set("ModifyDate", dr.Get<string>("ModifyDate", ""));
                                            mact.Set("ModifyUserCode", dr.Get<string>("ModifyUserCode", ""));
                                            // Each case row is written on its own insert.
                                            mact.Insert();
                                        }
                                    }
                                }
                            }

                        }
                        
                    }
                    else if (StandardType == "班级")//班级
                    {
                        // Class-level standard (班级). The same choice applies: exactly three
                        // matches when both extra codes are set, exactly two otherwise.
                        if (!string.IsNullOrEmpty(DiseaseCode2) && !string.IsNullOrEmpty(DiseaseCode3))
                        {
                            // Same per-student counting as the school level, but the outer query
                            // groups by school, grade and class, so allcount is the number of
                            // qualifying students in one class.
                            string sql = "  select SchoolCode,Grade,Class,COUNT(1) as 'allcount' from (\r\n" +
                                                "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 --在这区间内最近的几天\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=3\r\n" +
                                                ")x001 group by SchoolCode,Grade,Class\r\n";
                            // mact now reads from the class-level grouping text.
                            mact.ResetTable(sql);
                            // Keeps classes whose qualifying-student count reaches
                            // StandardPeoples.
                            MDataTable schools = mact.Select(" allcount >=" + SqlNumber(StandardPeoples)) ?? new MDataTable();
                            // Each row here is one class of one school, so one school can yield
                            // several records on the same day.
                            foreach (MDataRow schoolRow in schools.Rows)
                            {
                                // Per-class student count, saved later as DiseaseNumber.
                                int allcount = schoolRow.Get<int>("allcount", 0);
                                string SchoolCode = schoolRow.Get<string>("SchoolCode", "");
                                // Grade and Class narrow every later query and are written into
                                // the record.
                                string Grade = schoolRow.Get<string>("Grade", "");
                                string Class = schoolRow.Get<string>("Class", "");

                                mact.ResetTable("Report_School");
                                // Only the school is looked up; it must exist or Rows[0] throws.
                                MDataRow myschool = mact.Select("SchoolCode='" + SqlText(SchoolCode) + "'").Rows[0];

                                // Duplicate check is per class: a record already created today for
                                // this standard, school, grade and class blocks another one.
                                string sql_myjl = "select * from dbo.Report_Seedling where  DATEDIFF(DAY,CreateDate,GETDATE())=0 and StandardCode= '" + SqlText(StandardCode) + "' and SchoolCode='" + SqlText(SchoolCode) + "' and Grade='" + SqlText(Grade) + "' and Class='" + SqlText(Class) + "'";
                                mact.ResetTable(sql_myjl);
                                int jl_count = mact.Select().Rows.Count;
                                // Only a class with no record yet today goes on.
                                if (!(jl_count > 0))
                                {
                                    // Today-only test narrowed to this school, grade and class
                                    // with the three-match rule.
                                    string sql_ab = "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and AbsenceDate= CONVERT(varchar(10),GETDATE(),120)  and SchoolCode='" + SqlText(SchoolCode) + "' and Grade='" + SqlText(Grade) + "' and Class='" + SqlText(Class) + "'\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=3";
                                    mact.ResetTable(sql_ab);
                                    // At least one qualifying student in this class must have an
                                    // absence dated today.
                                    if (mact.Select().Rows.Count > 0)
                                    {
                                        // New record key, linked into each case row below.
                                        string SeedlingCode = Guid.NewGuid().ToString();
                                        // Class-level records also fill Grade and Class, which the
                                        // school-level branches leave unset.
                                        mact.ResetTable("Report_Seedling");
                                        mact.Set("SeedlingCode", SeedlingCode);
                                        mact.Set("DiseaseCode", DiseaseCode);
                                        mact.Set("SeedlingClaim", StandardName);
                                        mact.Set("SeedlingName", DiseaseCode);
                                        mact.Set("StandardTypeName", StandardTypeName);
                                        mact.Set("SchoolCode", SchoolCode);
                                        // These two values let the per-class duplicate check find
                                        // the record on a later run.
                                        mact.Set("Grade", Grade);
                                        mact.Set("Class", Class);
                                        mact.Set("SchoolNumber", myschool.Get<string>("SchoolNumber", ""));
                                        mact.Set("SchoolName", myschool.Get<string>("SchoolName", ""));
                                        mact.Set("CityName", myschool.Get<string>("CityName", ""));
                                        mact.Set("CountyName", myschool.Get<string>("CountyName", ""));
                                        mact.Set("CommunityName", myschool.Get<string>("CommunityName", ""));
                                        mact.Set("StandardType", StandardType);
                                        mact.Set("StandardDay", StandardDay);
                                        mact.Set("StandardPeoples", StandardPeoples);
                                        mact.Set("StandardOrder", StandardOrder);
                                        mact.Set("ThresholdCondition", ThresholdCondition);
                                        mact.Set("ThresholdCriteria", ThresholdCriteria);
                                        mact.Set("Contacts", myschool.Get<string>("Contacts", ""));
                                        mact.Set("ContactsPhone", myschool.Get<string>("ContactsPhone", ""));
                                        // Number of qualifying students in this class over the
                                        // window.
                                        mact.Set("DiseaseNumber", allcount);
                                        mact.Set("CreateDate", DateTime.Now);
                                        mact.Set("ResultStatues", "0");
                                        mact.Set("IsAccord", "是");
                                        mact.Set("StandardCode", StandardCode);
                                        mact.Set("sType", sType);
                                        mact.Set("DiseaseCode2", DiseaseCode2);
                                        mact.Set("DiseaseCode3", DiseaseCode3);
                                        // Writes the class record before its case rows.
                                        mact.Insert();
                                        //病例明细表 
                                        string sql_patientlist = "select b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode,COUNT(1)alcount \r\n"
                                       + "from report_absencedetail a inner join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n"
                                       + "where  (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n"
                                       + "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 and Casenature='新发' and SchoolCode='" + SqlText(SchoolCode) + "'and Grade='" + SqlText(Grade) + "' and Class='" + SqlText(Class) + "' --在这区间内最近的几天\r\n"
                                       + "group by b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode\r\n"
                                       + "having COUNT(1)=3";
                                        // Absence records for this class in the window with
                                        // exactly three matching detail rows, grouped with their
                                        // full detail columns.
                                        mact.ResetTable(sql_patientlist);
                                        // A null result becomes an empty table, leaving the record
                                        // without case rows.
                                        MDataTable last_patientlist = mact.Select() ?? new MDataTable();
                                        // One case row per grouped absence record.
                                        foreach (MDataRow dr in last_patientlist.Rows)
                                        {
                                            // Re-pointed on every pass before the row's values are
                                            // set.
                                            mact.ResetTable("report_seedlingcases");
                                            mact.Set("SeedlingCasesCode", Guid.NewGuid().ToString());
                                            mact.Set("SeedlingCode", SeedlingCode);
                                            mact.Set("AbsenceCode", dr.Get<string>("AbsenceCode", ""));
                                            mact.Set("SchoolCode", dr.Get<string>("SchoolCode", ""));
                                            mact.Set("AbsenceDate", dr.Get<string>("AbsenceDate", ""));
                                            mact.Set("Grade", dr.Get<string>("Grade", ""));
                                            mact.Set("Class", dr.Get<string>("Class", ""));
                                            mact.Set("OtherGrade", dr.Get<string>("OtherGrade", ""));
                                            mact.Set("Gender", dr.Get<string>("Gender", ""));
                                            mact.Set("StudentName", dr.Get<string>("StudentName", ""));
                                            mact.Set("Age", dr.Get<string>("Age", ""));
                                            mact.Set("Casenature", dr.Get<string>("Casenature", ""));
                                            mact.Set("CaseStatus", dr.Get<string>("CaseStatus", ""));
                                            mact.Set("Remark", dr.Get<string>("Remark", ""));
                                            mact.Set("AbsenceNumber", dr.Get<string>("AbsenceNumber", ""));
                                            mact.Set("Disease", dr.Get<string>("Disease", ""));
                                            // OrthrDisease, OrtherSymptom and OrtherHurt are the
                                            // target column names as the table spells them.
                                            mact.Set("OrthrDisease", dr.Get<string>("OtherDisease", ""));
                                            mact.Set("Symptom", dr.Get<string>("Symptom", ""));
                                            mact.Set("OrtherSymptom", dr.Get<string>("OtherSymptom", ""));
                                            mact.Set("Hurt", dr.Get<string>("Hurt", ""));
                                            mact.Set("OrtherHurt", dr.Get<string>("OtherHurt", ""));
                                            mact.Set("Degree", dr.Get<string>("Degree", ""));
                                            mact.Set("ReprotCode", dr.Get<string>("ReprotCode", ""));
                                            mact.Set("CreateDate", dr.Get<string>("CreateDate", ""));
                                            mact.Set("CreateUserCode", dr.Get<string>("CreateUserCode", ""));
                                            mact.Set("ModifyDate", dr.Get<string>("ModifyDate", ""));
                                            mact.Set("ModifyUserCode", dr.Get<string>("ModifyUserCode", ""));
                                            // Each case row is its own insert, not grouped with
                                            // the record in a transaction.
                                            mact.Insert();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Class-level grouping with the two-match rule; reached when one of
                            // the extra disease codes is empty, and that empty code still takes
                            // part in the OR list.
                            string sql = "  select SchoolCode,Grade,Class,COUNT(1) as 'allcount' from (\r\n" +
                                                "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 --在这区间内最近的几天\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=2\r\n" +
                                                ")x001 group by SchoolCode,Grade,Class\r\n";
                            // mact now reads from the two-match class grouping.
                            mact.ResetTable(sql);
                            // Keeps classes whose two-match student count reaches StandardPeoples.
                            MDataTable schools = mact.Select(" allcount >=" + SqlNumber(StandardPeoples)) ?? new MDataTable();
                            foreach (MDataRow schoolRow in schools.Rows)
                            {
                                // Per-class count saved as DiseaseNumber.
                                int allcount = schoolRow.Get<int>("allcount", 0);
                                string SchoolCode = schoolRow.Get<string>("SchoolCode", "");
                                string Grade = schoolRow.Get<string>("Grade", "");
                                string Class = schoolRow.Get<string>("Class", "");

                                mact.ResetTable("Report_School");
                                // School lookup for the contact and location fields; a missing row
                                // makes Rows[0] throw.
                                MDataRow myschool = mact.Select("SchoolCode='" + SqlText(SchoolCode) + "'").Rows[0];

                                // Per-class duplicate check on today's server date.
                                string sql_myjl = "select * from dbo.Report_Seedling where  DATEDIFF(DAY,CreateDate,GETDATE())=0 and StandardCode= '" + SqlText(StandardCode) + "' and SchoolCode='" + SqlText(SchoolCode) + "' and Grade='" + SqlText(Grade) + "' and Class='" + SqlText(Class) + "'";
                                mact.ResetTable(sql_myjl);
                                int jl_count = mact.Select().Rows.Count;
                                // Only a class with no record yet today goes on.
                                if (!(jl_count > 0))
                                {
                                    // Today-only test for this class with the two-match rule.
                                    string sql_ab = "select b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName,COUNT(1)alcount from report_absencedetail a \r\n" +
                                                "left join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n" +
                                                "where  Casenature='新发' and (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n" +
                                                "and AbsenceDate= CONVERT(varchar(10),GETDATE(),120)  and SchoolCode='" + SqlText(SchoolCode) + "' and Grade='" + SqlText(Grade) + "' and Class='" + SqlText(Class) + "'\r\n" +
                                                "group by b.AbsenceCode,b.SchoolCode,b.Grade,b.Class,b.StudentName\r\n" +
                                                "having COUNT(1)=2";
                                    mact.ResetTable(sql_ab);
                                    // Requires at least one qualifying student in this class with
                                    // an absence dated today.
                                    if (mact.Select().Rows.Count > 0)
                                    {
                                        // New record key, shared with the case rows.
                                        string SeedlingCode = Guid.NewGuid().ToString();
                                        mact.ResetTable("Report_Seedling");
                                        mact.Set("SeedlingCode", SeedlingCode);
                                        mact.Set("DiseaseCode", DiseaseCode);
                                        mact.Set("SeedlingClaim", StandardName);
                                        mact.Set("SeedlingName", DiseaseCode);
                                        mact.Set("StandardTypeName", StandardTypeName);
                                        mact.Set("SchoolCode", SchoolCode);
                                        // Grade and Class are stored so later runs that day can
                                        // match this record.
                                        mact.Set("Grade", Grade);
                                        mact.Set("Class", Class);
                                        mact.Set("SchoolNumber", myschool.Get<string>("SchoolNumber", ""));
                                        mact.Set("SchoolName", myschool.Get<string>("SchoolName", ""));
                                        mact.Set("CityName", myschool.Get<string>("CityName", ""));
                                        mact.Set("CountyName", myschool.Get<string>("CountyName", ""));
                                        mact.Set("CommunityName", myschool.Get<string>("CommunityName", ""));
                                        mact.Set("StandardType", StandardType);
                                        mact.Set("StandardDay", StandardDay);
                                        mact.Set("StandardPeoples", StandardPeoples);
                                        mact.Set("StandardOrder", StandardOrder);
                                        mact.Set("ThresholdCondition", ThresholdCondition);
                                        mact.Set("ThresholdCriteria", ThresholdCriteria);
                                        mact.Set("Contacts", myschool.Get<string>("Contacts", ""));
                                        mact.Set("ContactsPhone", myschool.Get<string>("ContactsPhone", ""));
                                        // Two-match student count for this class over the window.
                                        mact.Set("DiseaseNumber", allcount);
                                        mact.Set("CreateDate", DateTime.Now);
                                        mact.Set("ResultStatues", "0");
                                        mact.Set("IsAccord", "是");
                                        mact.Set("StandardCode", StandardCode);
                                        mact.Set("sType", sType);
                                        mact.Set("DiseaseCode2", DiseaseCode2);
                                        mact.Set("DiseaseCode3", DiseaseCode3);
                                        // Writes the class record before its case rows.
                                        mact.Insert();
                                        //病例明细表 
                                        string sql_patientlist = "select b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode,COUNT(1)alcount \r\n"
                                       + "from report_absencedetail a inner join Report_Student_Absence b on a.AbsenceCode=b.AbsenceCode\r\n"
                                       + "where  (a.DiseaseCode='" + SqlText(DiseaseCode) + "' or a.DiseaseCode='" + SqlText(DiseaseCode2) + "' or a.DiseaseCode='" + SqlText(DiseaseCode3) + "') \r\n"
                                       + "and DATEDIFF(DAY,AbsenceDate,GETDATE())<=" + SqlNumber(StandardDay) + "-1 and Casenature='新发' and SchoolCode='" + SqlText(SchoolCode) + "'and Grade='" + SqlText(Grade) + "' and Class='" + SqlText(Class) + "' --在这区间内最近的几天\r\n"
                                       + "group by b.AbsenceCode,SchoolCode,AbsenceDate,Grade,Class,OtherGrade,Gender,StudentName,Age,Casenature,CaseStatus,Remark,AbsenceNumber,Disease,OtherDisease,Symptom,OtherSymptom,Hurt,OtherHurt,Degree,ReprotCode,CreateDate,CreateUserCode,ModifyDate,ModifyUserCode\r\n"
                                       + "having COUNT(1)=2";
                                        // Absence records for this class in the window with
                                        // exactly two matching detail rows.
                                        mact.ResetTable(sql_patientlist);
                                        // A null result becomes an empty table, leaving the record
                                        // without case rows.
                                        MDataTable last_patientlist = mact.Select() ?? new MDataTable();
                                        foreach (MDataRow dr in last_patientlist.Rows)
                                        {
                                            // Re-pointed before each case row is filled.
                                            mact.ResetTable("report_seedlingcases");
                                            mact.Set("SeedlingCasesCode", Guid.NewGuid().ToString());
                                            mact.Set("SeedlingCode", SeedlingCode);
                                            mact.Set("AbsenceCode", dr.Get<string>("AbsenceCode", ""));
                                            mact.Set("SchoolCode", dr.Get<string>("SchoolCode", ""));
                                            mact.Set("AbsenceDate", dr.Get<string>("AbsenceDate", ""));
                                            mact.Set("Grade", dr.Get<string>("Grade", ""));
                                            mact.Set("Class", dr.Get<string>("Class", ""));
                                            mact.Set("OtherGrade", dr.Get<string>("OtherGrade", ""));
                                            mact.Set("Gender", dr.Get<string>("Gender", ""));
                                            mact.Set("StudentName", dr.Get<string>("StudentName", ""));
                                            mact.Set("Age", dr.Get<string>("Age", ""));
                                            mact.Set("Casenature", dr.Get<string>("Casenature", ""));
                                            mact.Set("CaseStatus", dr.Get<string>("CaseStatus", ""));
                                            mact.Set("Remark", dr.Get<string>("Remark", ""));
                                            mact.Set("AbsenceNumber", dr.Get<string>("AbsenceNumber", ""));
                                            mact.Set("Disease", dr.Get<string>("Disease", ""));
                                            // Target column names OrthrDisease, OrtherSymptom and
                                            // OrtherHurt are used exactly as the table spells
                                            // them.
                                            mact.Set("OrthrDisease", dr.Get<string>("OtherDisease", ""));
                                            mact.Set("Symptom", dr.Get<string>("Symptom", ""));
                                            mact.Set("OrtherSymptom", dr.Get<string>("OtherSymptom", ""));
                                            mact.Set("Hurt", dr.Get<string>("Hurt", ""));
                                            mact.Set("OrtherHurt", dr.Get<string>("OtherHurt", ""));
                                            mact.Set("Degree", dr.Get<string>("Degree", ""));
                                            mact.Set("ReprotCode", dr.Get<string>("ReprotCode", ""));
                                            mact.Set("CreateDate", dr.Get<string>("CreateDate", ""));
                                            mact.Set("CreateUserCode", dr.Get<string>("CreateUserCode", ""));
                                            mact.Set("ModifyDate", dr.Get<string>("ModifyDate", ""));
                                            mact.Set("ModifyUserCode", dr.Get<string>("ModifyUserCode", ""));
                                            // Last case insert for this class record; the loop
                                            // moves on to the next absence record, then the next
                                            // class.
                                            mact.Insert();
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

            }
        }



    }


}
