-- Example data for the report library: a sales report with its procedure, filters, context menu,
-- column layout, and an Excel download with its template.
CREATE TABLE SALES (
    VOUCHERNO INT, BILLDATE NVARCHAR(10), DIVISION NVARCHAR(50), ITEMGROUP NVARCHAR(50),
    ITEMNAME NVARCHAR(100), QTY INT, AMOUNT DECIMAL(18,2), REPORTGROUP3 NVARCHAR(5)
);
INSERT INTO SALES VALUES
    (101, '2024-01-03', 'North', 'Beverages', 'Green tea', 12, 96.00, 'True'),
    (102, '2024-01-09', 'North', 'Beverages', 'Coffee beans', 5, 140.50, 'True'),
    (103, '2024-01-15', 'South', 'Snacks', 'Salted nuts', 20, 110.00, 'True'),
    (104, '2024-01-22', 'North', 'Snacks', 'Rice crackers', 8, 36.00, 'True'),
    (105, '2024-01-28', 'South', 'Beverages', 'Green tea', 3, 24.00, 'False'),
    (106, '2024-02-02', 'North', 'Snacks', 'Salted nuts', 4, 22.00, 'True');

INSERT INTO REPORTMASTER (REPORTNAME, REPORTNAME_PATH, PROCNAME, HASDYNAMICCOLUMNS, DYNAMICCOLUMNSLEVEL)
    VALUES ('Sales Report', 'sales-report', 'sproc_SalesReport', 0, 0);
INSERT INTO REPORTDETAILS VALUES
    ('sales-report', 'DATE1', '@FROMDATE'),
    ('sales-report', 'DATE2', '@TODATE'),
    ('sales-report', 'DIVISIONNAME', '@DIVISION');
INSERT INTO REPORTCONTEXTMENU VALUES ('sales-report', 'Item ledger');
INSERT INTO REPORTCOLUMNFORMAT (RepName, ColHeader, ColPosition, Size, Visible, MappingName, StringFormat, Alignment, HeaderOption, ColGroup) VALUES
    ('Sales Report', 'Item', 1, 200, 1, 'ITEMNAME', NULL, 'left', NULL, NULL),
    ('Sales Report', 'Quantity', 3, 80, 1, 'QTY', 'N0', 'right', NULL, 'Sales'),
    ('Sales Report', 'Amount', 4, 100, 1, 'AMOUNT', 'N2', 'right', NULL, 'Sales'),
    ('Sales Report', 'Group', 2, 120, 0, 'ITEMGROUP', NULL, 'left', NULL, NULL);

-- Rows of the period and division, then their totals by item group; the header values are
-- computed from the same rows.
CREATE PROCEDURE sproc_SalesReport
    @FROMDATE NVARCHAR(10) = '2000-01-01', @TODATE NVARCHAR(10) = '2999-12-31', @DIVISION NVARCHAR(50) = '%',
    @priceType NVARCHAR(20) = NULL, @calculationtype NVARCHAR(20) = NULL,
    @P_COMPANYCODEPK INT = NULL OUTPUT, @P_BRANCHCODEPK INT = NULL OUTPUT, @P_ACCOUNTINGYEARPK INT = NULL OUTPUT,
    @P_FYBEGIN NVARCHAR(10) = NULL OUTPUT, @P_FYEND NVARCHAR(10) = NULL OUTPUT, @P_REPORTTITLE NVARCHAR(100) = NULL OUTPUT,
    @P_FROMDATE NVARCHAR(10) = NULL OUTPUT, @P_TODATE NVARCHAR(10) = NULL OUTPUT, @P_POWERDBY NVARCHAR(100) = NULL OUTPUT,
    @P_LASTVOUCHERNO INT = NULL OUTPUT, @P_STATUS NVARCHAR(20) = NULL OUTPUT, @P_UserName NVARCHAR(50) = NULL OUTPUT,
    @P_P_CODE NVARCHAR(20) = NULL OUTPUT, @P_P_NAME NVARCHAR(100) = NULL OUTPUT, @P_GROUPNAME NVARCHAR(50) = NULL OUTPUT,
    @P_CATEGORYNAME NVARCHAR(50) = NULL OUTPUT, @P_BINLOCATION NVARCHAR(50) = NULL OUTPUT, @PROJECT NVARCHAR(50) = NULL OUTPUT,
    @REPORTNAME NVARCHAR(MAX) = NULL OUTPUT, @REPCRITERIA NVARCHAR(MAX) = NULL OUTPUT
AS
BEGIN
    SET @P_COMPANYCODEPK = 1;
    SET @P_BRANCHCODEPK = 2;
    SET @P_ACCOUNTINGYEARPK = 2024;
    SET @P_FYBEGIN = '2024-01-01';
    SET @P_FYEND = '2024-12-31';
    SET @P_REPORTTITLE = CONCAT('Sales Report (', @priceType, ', ', @calculationtype, ')');
    SET @P_FROMDATE = @FROMDATE;
    SET @P_TODATE = @TODATE;
    SET @P_POWERDBY = 'Report library';
    SELECT @P_LASTVOUCHERNO = MAX(VOUCHERNO) FROM SALES WHERE BILLDATE BETWEEN @FROMDATE AND @TODATE AND DIVISION LIKE @DIVISION;
    SET @P_STATUS = 'Final';
    SET @P_UserName = 'admin';
    SET @REPORTNAME = 'Sales Report';
    SET @REPCRITERIA = CONCAT('From ', @FROMDATE, ' to ', @TODATE, ', division ', @DIVISION);
    SELECT BILLDATE, ITEMGROUP, ITEMNAME, QTY, AMOUNT FROM SALES
        WHERE BILLDATE BETWEEN @FROMDATE AND @TODATE AND DIVISION LIKE @DIVISION ORDER BY BILLDATE;
    SELECT ITEMGROUP, SUM(QTY) AS QTY, SUM(AMOUNT) AS AMOUNT FROM SALES
        WHERE BILLDATE BETWEEN @FROMDATE AND @TODATE AND DIVISION LIKE @DIVISION GROUP BY ITEMGROUP ORDER BY ITEMGROUP;
END
GO

CREATE TABLE REPORTDOWNLOAD (REPORTNAME NVARCHAR(200), REPORTPATH NVARCHAR(1000));
INSERT INTO REPORTDOWNLOAD VALUES ('Sales Report',
    'example/data/sales-template.xlsx*#*SELECT ITEMNAME, QTY, AMOUNT, REPORTGROUP3 FROM SALES WHERE DIVISION LIKE @cmbname ORDER BY VOUCHERNO*#*Sales Report');
CREATE TABLE DOWNLOADCOLUMNS (REPORTNAME NVARCHAR(200), COLUMNNAME NVARCHAR(100), DISPLAYNAME NVARCHAR(100), WIDTH INT, COLUMNTYPE NVARCHAR(20), DISPLAYORDER INT);
INSERT INTO DOWNLOADCOLUMNS VALUES
    ('Sales Report', 'ITEMNAME', 'Item', 30, 'alignleft', 1),
    ('Sales Report', 'QTY', 'Quantity', 10, 'center', 2),
    ('Sales Report', 'AMOUNT', 'Amount', 12, 'center', 3);
CREATE TABLE DOWNLOADMERGEHEADER (REPORTNAME NVARCHAR(200), POSITION INT, MERGEHEADER NVARCHAR(100));
INSERT INTO DOWNLOADMERGEHEADER VALUES ('Sales Report', 1, 'Item'), ('Sales Report', 2, 'Sales'), ('Sales Report', 3, 'Sales');

-- The download procedures get every property of the request as a parameter.
CREATE PROCEDURE sproc_Report_Download_GetAllReport
    @repname NVARCHAR(200), @cmbname NVARCHAR(100) = NULL, @cmbId INT = 0, @requestedby NVARCHAR(50) = NULL,
    @actionname NVARCHAR(20) = NULL, @Rparam NVARCHAR(MAX) = NULL, @priceType NVARCHAR(20) = NULL,
    @calculationtype NVARCHAR(20) = NULL, @COLUMNSETTING NVARCHAR(MAX) = NULL
AS
    SELECT REPORTPATH AS ReportPath FROM REPORTDOWNLOAD WHERE REPORTNAME = @repname;
GO
CREATE PROCEDURE sproc_Report_Download_GetColumnStructure
    @repname NVARCHAR(200), @cmbname NVARCHAR(100) = NULL, @cmbId INT = 0, @requestedby NVARCHAR(50) = NULL,
    @actionname NVARCHAR(20) = NULL, @Rparam NVARCHAR(MAX) = NULL, @priceType NVARCHAR(20) = NULL,
    @calculationtype NVARCHAR(20) = NULL, @COLUMNSETTING NVARCHAR(MAX) = NULL
AS
    SELECT COLUMNNAME AS columnname, DISPLAYNAME AS displayname, WIDTH AS width, COLUMNTYPE AS columnType, DISPLAYORDER AS displayorder
        FROM DOWNLOADCOLUMNS WHERE REPORTNAME = @repname ORDER BY DISPLAYORDER;
GO
