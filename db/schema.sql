-- Reporting database schema for MariaDB (stand-in for the SQL Server database): only the tables,
-- columns and view that the program reads or writes. Rowversion columns (rv, delversion) are binary(8).
-- Dates the program compares as text (AbsenceDate, TianBiaoDate, SuspnDate, teachingdate, tokengetdate) are varchar(10);
-- Report_Seedling and report_seedlingcases take the text values that seleseedling copies into them.

CREATE TABLE IF NOT EXISTS adf_datadic (
  diccode varchar(50) NOT NULL PRIMARY KEY,
  dicvalue varchar(2000)
);

CREATE TABLE IF NOT EXISTS adf_user (
  usercode varchar(50) NOT NULL PRIMARY KEY,
  CountyName varchar(50),
  fzcellphone1 varchar(20),
  fzcellphone2 varchar(20),
  fzcellphone3 varchar(20),
  departmentcellphone varchar(20)
);

CREATE TABLE IF NOT EXISTS adf_userrole (
  UserCode varchar(50) NOT NULL,
  RoleCode varchar(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS adf_messagecenter (
  sendcode varchar(50) NOT NULL,
  sendtype int,
  wxopenid varchar(100),
  wxtemplatecode varchar(100),
  email varchar(100),
  sendtitle varchar(200),
  msgcontent text,
  issend int NOT NULL DEFAULT 0,
  sendtime datetime,
  createdatetime datetime
);

CREATE TABLE IF NOT EXISTS adf_wxcfg (
  appid varchar(100),
  appsecret varchar(100),
  isenabled int
);

CREATE TABLE IF NOT EXISTS adf_wxaccesstoken (
  accesstoken varchar(600),
  usetime int,
  expiretime datetime,
  tokengetdate varchar(10),
  gettimes int
);

CREATE TABLE IF NOT EXISTS adf_emailcfg (
  smtpservice varchar(100),
  sendemail varchar(100),
  sendpwd varchar(100),
  isenabled int
);

CREATE TABLE IF NOT EXISTS report_county (
  countycode varchar(20) NOT NULL PRIMARY KEY,
  countyname varchar(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS report_community (
  CommunityCode varchar(50) NOT NULL PRIMARY KEY,
  CommunityName varchar(100)
);

CREATE TABLE IF NOT EXISTS report_school (
  SchoolCode varchar(50) NOT NULL PRIMARY KEY,
  SchoolName varchar(200),
  SchoolNumber varchar(50),
  OrganizationCode varchar(50),
  SchoolTypeName varchar(50),
  CityName varchar(50),
  CountyName varchar(50),
  CommunityName varchar(50),
  isDirectly varchar(10),
  isInternational varchar(10),
  Contacts varchar(50),
  ContactsPhone varchar(20),
  SchoolLeaders varchar(50),
  LContactsPhone varchar(20),
  RegisterDate datetime
);

CREATE TABLE IF NOT EXISTS report_student (
  StudentCode varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  Grade varchar(50)
);

CREATE TABLE IF NOT EXISTS report_student_absence (
  AbsenceCode varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  AbsenceDate varchar(10),
  Grade varchar(50),
  Class varchar(50),
  OtherGrade varchar(50),
  StudentName varchar(50),
  Gender varchar(10),
  Age int,
  ParentName varchar(50),
  ParentPhoneNumber varchar(20),
  Casenature varchar(20),
  CaseStatus varchar(50),
  isIntoSchool varchar(10),
  AbsenceNumber varchar(20),
  Symptom varchar(500),
  OtherSymptom varchar(500),
  Disease varchar(500),
  OtherDisease varchar(500),
  Hurt varchar(500),
  OtherHurt varchar(500),
  Degree varchar(50),
  Remark varchar(500),
  ReprotCode varchar(50),
  CreateDate datetime,
  CreateUserCode varchar(50),
  ModifyDate datetime,
  ModifyUserCode varchar(50),
  rv binary(8)
);

CREATE TABLE IF NOT EXISTS report_absencedetail (
  AbsenceCode varchar(50) NOT NULL,
  DiseaseCode varchar(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS Report_Student_Absence_Management (
  AbsenceCode varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  isBlackSchool int,
  DealStatus varchar(50),
  OtherDealStatus varchar(200)
);

CREATE TABLE IF NOT EXISTS report_teacher_absence (
  AbsenceCode varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  AbsenceDate varchar(10),
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS report_noabsence (
  NoAbsenceId varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  TianBiaoDate varchar(10),
  WuRenLeiXing varchar(20),
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS report_suspension (
  SuspensionId varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  SuspnDate varchar(10),
  IsClasses varchar(20),
  SuspensionType varchar(20),
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS report_emergency (
  EmergencyId varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS Report_NoonSignIn (
  SignInCode varchar(50) NOT NULL PRIMARY KEY,
  SchoolCode varchar(50),
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS report_teaching_calendar (
  teachingdate varchar(10) NOT NULL,
  IsClasses varchar(20)
);

CREATE TABLE IF NOT EXISTS report_configure (
  ispressreport int
);

CREATE TABLE IF NOT EXISTS report_timingsend (
  timingsendcode varchar(50) NOT NULL PRIMARY KEY,
  sendmessage text,
  sendphone varchar(500),
  wxteamname varchar(100),
  sendappointmenttime datetime,
  remindertime datetime,
  sendstatus int NOT NULL DEFAULT 0,
  clicknum int,
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS Report_PhoneMessage (
  MessageCode varchar(50) NOT NULL PRIMARY KEY,
  title varchar(500),
  message text,
  SchoolCodeArr text,
  lettertype int,
  batchId varchar(100),
  code int,
  CreateDate datetime,
  CreateUserCode varchar(50)
);

CREATE TABLE IF NOT EXISTS Report_PhoneMessage_detail (
  MessageDetailCode varchar(50) NOT NULL PRIMARY KEY,
  MessageCode varchar(50),
  SendCommunityCode varchar(50),
  SendCityName varchar(50),
  SendCountyName varchar(50),
  SchoolCode varchar(50),
  PhoneNumber text
);

CREATE TABLE IF NOT EXISTS Report_QPhoneMessage_detail (
  MessageDetailCode varchar(50) NOT NULL PRIMARY KEY,
  MessageCode varchar(50),
  SeedlingCode varchar(50),
  SendCommunityCode varchar(50),
  SendCityName varchar(50),
  SendCountyName varchar(50),
  SchoolCode varchar(50),
  PhoneNumber varchar(20),
  QPhoneNumber text
);

CREATE TABLE IF NOT EXISTS report_standard (
  StandardCode varchar(50) NOT NULL PRIMARY KEY,
  StandardName varchar(200),
  StandardType varchar(20),
  StandardTypeName varchar(50),
  sType varchar(20),
  DiseaseCode varchar(50),
  DiseaseCode2 varchar(50),
  DiseaseCode3 varchar(50),
  StandardDay int,
  StandardPeoples int,
  StandardOrder int,
  ThresholdCondition varchar(200),
  ThresholdCriteria varchar(200)
);

CREATE TABLE IF NOT EXISTS Report_Seedling (
  SeedlingCode varchar(50) NOT NULL PRIMARY KEY,
  SeedlingName varchar(200),
  SeedlingClaim varchar(200),
  StandardCode varchar(50),
  StandardType varchar(20),
  StandardTypeName varchar(50),
  sType varchar(20),
  DiseaseCode varchar(50),
  DiseaseCode2 varchar(50),
  DiseaseCode3 varchar(50),
  StandardDay varchar(10),
  StandardPeoples varchar(10),
  StandardOrder varchar(10),
  ThresholdCondition varchar(200),
  ThresholdCriteria varchar(200),
  SchoolCode varchar(50),
  SchoolNumber varchar(50),
  SchoolName varchar(200),
  CityName varchar(50),
  CountyName varchar(50),
  CommunityName varchar(50),
  Grade varchar(50),
  Class varchar(50),
  Contacts varchar(50),
  ContactsPhone varchar(20),
  DiseaseNumber int,
  ResultStatues varchar(10),
  IsAccord varchar(10),
  CreateDate datetime
);

CREATE TABLE IF NOT EXISTS report_seedlingcases (
  SeedlingCasesCode varchar(50) NOT NULL PRIMARY KEY,
  SeedlingCode varchar(50),
  AbsenceCode varchar(50),
  SchoolCode varchar(50),
  AbsenceDate varchar(10),
  Grade varchar(50),
  Class varchar(50),
  OtherGrade varchar(50),
  StudentName varchar(50),
  Gender varchar(10),
  Age varchar(10),
  Casenature varchar(20),
  CaseStatus varchar(50),
  AbsenceNumber varchar(20),
  Symptom varchar(500),
  OrtherSymptom varchar(500),
  Disease varchar(500),
  OrthrDisease varchar(500),
  Hurt varchar(500),
  OrtherHurt varchar(500),
  Degree varchar(50),
  Remark varchar(500),
  ReprotCode varchar(50),
  CreateDate varchar(30),
  CreateUserCode varchar(50),
  ModifyDate varchar(30),
  ModifyUserCode varchar(50)
);

CREATE OR REPLACE VIEW report_vseedlingdetail AS
  SELECT SeedlingCode, SeedlingClaim, SchoolCode, SchoolName, CreateDate FROM Report_Seedling;

CREATE TABLE IF NOT EXISTS report_VersionTab (
  code varchar(20) NOT NULL PRIMARY KEY,
  stucodeversion varchar(50),
  delversion varchar(50)
);

-- DataSync and DeleteData keep the last version they sent in this one row.
INSERT IGNORE INTO report_VersionTab (code) VALUES ('123456789');

CREATE TABLE IF NOT EXISTS report_delstuTab (
  AbsenceCode varchar(50) NOT NULL PRIMARY KEY,
  delversion binary(8)
);
