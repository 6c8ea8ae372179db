-- Schema of the activation server database, with the rows the program needs at its first start.
-- Applied by LPWASInterface.DatabaseUpdater.CheckDatabase() when the tables are missing.
-- Batches are separated by lines holding only GO.

CREATE TABLE tblUser (
	idUser                     int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Username                   nvarchar(255) NULL,
	Password                   nvarchar(255) NULL,
	ChangePassword             bit NULL,
	Alias                      nvarchar(255) NULL,
	Firstname                  nvarchar(255) NULL,
	Lastname                   nvarchar(255) NULL,
	eMail                      nvarchar(255) NULL,
	Language                   nvarchar(50) NULL,
	IsActive                   bit NULL,
	IsAdministrator            bit NULL,
	ViewAndModify              bit NULL,
	Tools                      bit NULL,
	CreateKeys                 bit NULL,
	Reports                    bit NULL,
	DefaultProject             nvarchar(255) NULL,
	GridFontSize               nvarchar(20) NULL,
	GridRowCount               int NULL,
	DisplayFieldsWASRequest    nvarchar(1000) NULL,
	DisplayFieldsWASActivation nvarchar(1000) NULL,
	DateFormat                 nvarchar(20) NULL,
	LastLogin                  datetime NULL,
	Created                    datetime NULL,
	CreatedBy                  nvarchar(255) NULL,
	Modified                   datetime NULL,
	ModifiedBy                 nvarchar(255) NULL
);
GO

CREATE TABLE tblProject (
	idProject   int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ProjectId   nvarchar(255) NULL,
	Projectname nvarchar(255) NULL,
	Created     datetime NULL,
	CreatedBy   nvarchar(255) NULL,
	Modified    datetime NULL,
	ModifiedBy  nvarchar(255) NULL
);
GO

CREATE TABLE tblProjectUser (
	idProjectUser int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxProject    int NULL,
	idxUser       int NULL,
	Created       datetime NULL,
	CreatedBy     nvarchar(255) NULL,
	Modified      datetime NULL,
	ModifiedBy    nvarchar(255) NULL
);
GO

CREATE TABLE tblCompanyInformation (
	idCompanyInformation int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CompanyName          nvarchar(255) NULL,
	Logo                 nvarchar(255) NULL,
	HostingPackage       int NULL,
	Created              datetime NULL,
	CreatedBy            nvarchar(255) NULL,
	Modified             datetime NULL,
	ModifiedBy           nvarchar(255) NULL
);
GO

CREATE TABLE tblWASActivation (
	idWASActivation  int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Projectname      nvarchar(255) NULL,
	ModuleID         nvarchar(50) NULL,
	Keytype          int NULL,
	Entrykey         nvarchar(255) NULL,
	IsLocked         bit NULL,
	Tries            int NULL,
	MaxTries         int NULL,
	CheckLicenceDays int NULL,
	ExternalGroup    nvarchar(50) NULL,
	ExternalID       nvarchar(50) NULL,
	Notice           nvarchar(max) NULL,
	Reseller         nvarchar(255) NULL,
	idxWASRequest    int NULL,
	Created          datetime NULL,
	CreatedBy        nvarchar(255) NULL,
	Modified         datetime NULL,
	ModifiedBy       nvarchar(255) NULL
);
GO

CREATE TABLE tblWASRequest (
	idWASRequest int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	RequestTime  datetime NULL,
	Requesttype  int NULL,
	Result       int NULL,
	Projectname  nvarchar(255) NULL,
	ModuleID     nvarchar(255) NULL,
	TheKey       nvarchar(255) NULL,
	Customername nvarchar(255) NULL,
	eMail        nvarchar(255) NULL,
	LicenceID    nvarchar(50) NULL,
	Hostname     nvarchar(255) NULL,
	IPAddress    nvarchar(50) NULL,
	OEMName      nvarchar(255) NULL,
	LPVersion    nvarchar(100) NULL,
	FileVersion  int NULL,
	FileDate     datetime NULL,
	RunNo        int NULL,
	Ticket       nvarchar(max) NULL,
	Reseller     nvarchar(255) NULL,
	AppVersion   nvarchar(100) NULL,
	CallerType   nvarchar(20) NULL,
	Created      datetime NULL,
	CreatedBy    nvarchar(255) NULL,
	Modified     datetime NULL,
	ModifiedBy   nvarchar(255) NULL
);
GO

CREATE TABLE tblHistory (
	idHistory        int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxWASRequest    int NULL,
	idxWASActivation int NULL,
	[Try]            int NULL,
	Result           int NULL,
	Active           int NULL,
	NextCheckLicence datetime NULL,
	Created          datetime NULL,
	CreatedBy        nvarchar(255) NULL,
	Modified         datetime NULL,
	ModifiedBy       nvarchar(255) NULL
);
GO

CREATE TABLE tblToAcknowledge (
	idToAcknowledge  int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AckType          int NULL,
	idxWASRequest    int NULL,
	idxWASActivation int NULL,
	idxHistory       int NULL,
	Created          datetime NULL,
	CreatedBy        nvarchar(255) NULL,
	Modified         datetime NULL,
	ModifiedBy       nvarchar(255) NULL
);
GO

CREATE TABLE tblAnswer (
	idAnswer       int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxWASRequest  int NULL,
	SentKey        nvarchar(max) NULL,
	Keytype        int NULL,
	IsAcknowledged bit NULL,
	Created        datetime NULL,
	CreatedBy      nvarchar(255) NULL,
	Modified       datetime NULL,
	ModifiedBy     nvarchar(255) NULL
);
GO

CREATE TABLE tblInstCode (
	idInstCode    int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxWASRequest int NULL,
	Code          int NULL,
	InstCode      nvarchar(255) NULL,
	Created       datetime NULL,
	CreatedBy     nvarchar(255) NULL,
	Modified      datetime NULL,
	ModifiedBy    nvarchar(255) NULL
);
GO

CREATE TABLE tblCustomerInfo (
	idCustomerInfo int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CompanyName    nvarchar(255) NULL,
	Salutation     nvarchar(255) NULL,
	AcademicTitle  nvarchar(255) NULL,
	JobTitle       nvarchar(255) NULL,
	FirstName      nvarchar(255) NULL,
	LastName       nvarchar(255) NULL,
	StreetAddress1 nvarchar(255) NULL,
	StreetAddress2 nvarchar(255) NULL,
	ZIP            nvarchar(50) NULL,
	City           nvarchar(255) NULL,
	State          nvarchar(255) NULL,
	Country        nvarchar(255) NULL,
	Phone1         nvarchar(255) NULL,
	Phone2         nvarchar(255) NULL,
	eMail          nvarchar(255) NULL,
	Language       nvarchar(50) NULL,
	WebAddress     nvarchar(255) NULL,
	CustomerNumber nvarchar(255) NULL,
	Projectname    nvarchar(255) NULL,
	EntryKey       nvarchar(255) NULL,
	Newsletter1    bit NULL,
	Newsletter2    bit NULL,
	Newsletter3    bit NULL,
	Newsletter4    bit NULL,
	Customer1      nvarchar(255) NULL,
	Customer2      nvarchar(255) NULL,
	Created        datetime NULL,
	CreatedBy      nvarchar(255) NULL,
	Modified       datetime NULL,
	ModifiedBy     nvarchar(255) NULL
);
GO

CREATE TABLE tblCustomerInfoWASActivation (
	idxCustomerInfo  int NULL,
	idxWASActivation int NULL
);
GO

CREATE TABLE tblLicValueSet (
	idLicValueSet int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	LVSName       nvarchar(255) NULL,
	Sourcetype    int NULL,
	code          nvarchar(255) NULL,
	Created       datetime NULL,
	CreatedBy     nvarchar(255) NULL,
	Modified      datetime NULL,
	ModifiedBy    nvarchar(255) NULL
);
GO

CREATE TABLE tblLVSActivation (
	idLVSActivation  int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxLicValueSet   int NULL,
	idxWASActivation int NULL,
	Created          datetime NULL,
	CreatedBy        nvarchar(255) NULL,
	Modified         datetime NULL,
	ModifiedBy       nvarchar(255) NULL
);
GO

CREATE TABLE tblLVSActivationSlot (
	idLVSActivationSlot int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxLicValueSet      int NULL,
	idxHistory          int NULL
);
GO

CREATE TABLE tblLicValueGroup (
	idLicValueGroup int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxLicValueSet  int NULL,
	Grouptype       int NULL,
	ModuleId        nvarchar(50) NULL,
	Created         datetime NULL,
	CreatedBy       nvarchar(255) NULL,
	Modified        datetime NULL,
	ModifiedBy      nvarchar(255) NULL
);
GO

CREATE TABLE tblLicValuePart (
	idLicValuePart   int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxLicValueGroup int NULL,
	Parttype         int NULL,
	Partname         nvarchar(255) NULL,
	Created          datetime NULL,
	CreatedBy        nvarchar(255) NULL,
	Modified         datetime NULL,
	ModifiedBy       nvarchar(255) NULL
);
GO

CREATE TABLE tblLicValue (
	idLicValue      int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	idxLicValuePart int NULL,
	LVToken         int NULL,
	LVName          nvarchar(255) NULL,
	LVValue         nvarchar(max) NULL,
	LVChangeValue   nvarchar(max) NULL,
	IsVisible       bit NULL,
	IsSystem        bit NULL,
	Created         datetime NULL,
	CreatedBy       nvarchar(255) NULL,
	Modified        datetime NULL,
	ModifiedBy      nvarchar(255) NULL
);
GO

CREATE TABLE tblLVSCtrl (
	idLVSCtrl   int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Projectname nvarchar(255) NULL,
	Grouptype   int NULL,
	Parttype    int NULL,
	Token       int NULL,
	Caption     nvarchar(255) NULL,
	Datatype    nvarchar(50) NULL,
	IsVisible   bit NULL,
	IsInternal  bit NULL,
	IsReadOnly  bit NULL,
	Sortorder   int NULL
);
GO

-- Copies the licence value set @idLicValueSet with its groups, parts and values, links the copy to
-- the activation of @Entrykey and returns the new set's id; 0 when the key or the set is unknown.
CREATE PROCEDURE lpCopyLicenseFile
	@idLicValueSet int,
	@Entrykey nvarchar(255)
AS
BEGIN
	DECLARE @idWASActivation int;
	DECLARE @idNewSet int;
	DECLARE @idGroup int;
	DECLARE @idNewGroup int;
	DECLARE @idPart int;
	DECLARE @idNewPart int;

	SET @idWASActivation = (SELECT MAX(idWASActivation) FROM tblWASActivation WHERE Entrykey = @Entrykey);
	SET @idNewSet = (SELECT idLicValueSet FROM tblLicValueSet WHERE idLicValueSet = @idLicValueSet);
	IF @idWASActivation IS NULL OR @idNewSet IS NULL
	BEGIN
		SELECT 0 AS idLicValueSet;
		RETURN;
	END

	INSERT INTO tblLicValueSet (LVSName, Sourcetype, code, Created)
		SELECT LVSName, Sourcetype, code, GETDATE() FROM tblLicValueSet WHERE idLicValueSet = @idLicValueSet;
	SET @idNewSet = @@IDENTITY;

	INSERT INTO tblLVSActivation (idxLicValueSet, idxWASActivation) VALUES (@idNewSet, @idWASActivation);

	SET @idGroup = (SELECT MIN(idLicValueGroup) FROM tblLicValueGroup WHERE idxLicValueSet = @idLicValueSet);
	WHILE @idGroup IS NOT NULL
	BEGIN
		INSERT INTO tblLicValueGroup (idxLicValueSet, Grouptype, ModuleId)
			SELECT @idNewSet, Grouptype, ModuleId FROM tblLicValueGroup WHERE idLicValueGroup = @idGroup;
		SET @idNewGroup = @@IDENTITY;

		SET @idPart = (SELECT MIN(idLicValuePart) FROM tblLicValuePart WHERE idxLicValueGroup = @idGroup);
		WHILE @idPart IS NOT NULL
		BEGIN
			INSERT INTO tblLicValuePart (idxLicValueGroup, Parttype, Partname)
				SELECT @idNewGroup, Parttype, Partname FROM tblLicValuePart WHERE idLicValuePart = @idPart;
			SET @idNewPart = @@IDENTITY;

			INSERT INTO tblLicValue (idxLicValuePart, LVToken, LVName, LVValue, LVChangeValue, IsVisible, IsSystem)
				SELECT @idNewPart, LVToken, LVName, LVValue, LVChangeValue, IsVisible, IsSystem FROM tblLicValue WHERE idxLicValuePart = @idPart;

			SET @idPart = (SELECT MIN(idLicValuePart) FROM tblLicValuePart WHERE idxLicValueGroup = @idGroup AND idLicValuePart > @idPart);
		END

		SET @idGroup = (SELECT MIN(idLicValueGroup) FROM tblLicValueGroup WHERE idxLicValueSet = @idLicValueSet AND idLicValueGroup > @idGroup);
	END

	SELECT @idNewSet AS idLicValueSet;
END
GO

-- First administrator: an empty password with ChangePassword=1 forces a new password at the first
-- login, as a password reset does. The other settings are those ManageUser writes for a new user.
INSERT INTO tblUser (Username, Password, ChangePassword, Alias, Firstname, Lastname, eMail, Language,
	IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports,
	DefaultProject, GridFontSize, GridRowCount, DisplayFieldsWASRequest, DisplayFieldsWASActivation, DateFormat)
VALUES ('admin', '', 1, 'admin', '', 'Administrator', '', 'english',
	1, 1, 1, 1, 1, 1,
	'', '10pt', 50, '100;38;45;47;97;46;85;68;69;39;493;496', '39;35;37;36;46;85;70;89', 'DD/MM/YYYY');
GO

-- Control rows of the licence views ('*' = every project): which tokens of the licence (0),
-- module (1) and data (2) groups are shown, in which order.
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 1, 'Copy protection', 1, 0, 0, 1);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 2, 'Installation code', 1, 0, 0, 2);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 3, 'Manufacturer', 1, 0, 0, 3);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 4, 'Customer', 1, 0, 0, 4);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 5, 'Licence file version', 1, 0, 0, 5);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 6, 'Licence file id', 1, 0, 0, 6);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 8, 'Licence file date', 1, 0, 0, 8);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 9, 'Internal flag', 1, 0, 0, 9);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 12, 'Project name', 1, 0, 0, 12);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 13, 'Activation server URL', 1, 0, 0, 13);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 17, 'Licence control mode', 1, 0, 0, 17);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 18, 'Next licence control', 1, 0, 0, 18);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 20, 'Security level', 1, 0, 0, 20);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 21, 'Mode of manipulation recognition', 1, 0, 0, 21);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 25, 'Licence control ends', 1, 0, 0, 25);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 29, 'Manipulation recognition', 1, 0, 0, 29);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 30, 'Allow setting values', 1, 0, 0, 30);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 31, 'Allow URL changes', 1, 0, 0, 31);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 35, 'Concurrent user step', 1, 0, 0, 35);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 36, 'Check interval', 1, 0, 0, 36);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 0, 0, 37, 'Tolerance percentage', 1, 0, 0, 37);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 0, 'Activation key expiry', 1, 0, 0, 100);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 1, 'Number of licences', 1, 0, 0, 101);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 2, 'Valid until', 1, 0, 0, 102);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 3, 'Demo', 1, 0, 0, 103);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 4, 'Module type', 1, 0, 0, 104);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 5, 'Valid days', 1, 0, 0, 105);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 6, 'Expiry date', 1, 0, 0, 106);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 7, 'Module name', 1, 0, 0, 107);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 8, 'Internal flag', 1, 0, 0, 108);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 9, 'Activation state', 1, 0, 0, 109);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 1, 1, 10, 'Web licence file', 1, 0, 0, 110);
INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, Caption, IsVisible, IsInternal, IsReadOnly, Sortorder) VALUES ('*', 2, 2, 1, 'Parameter', 1, 0, 0, 200);
GO
