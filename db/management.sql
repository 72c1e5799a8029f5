-- IXREMEX management service database. Idempotent: safe to run again.
-- Tables match the NHibernate mappings in IXREMEX.ManagementService.DataEntities/Mappings.
CREATE DATABASE IF NOT EXISTS ixremex CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'ixremex'@'localhost' IDENTIFIED BY 'ixremex';
CREATE USER IF NOT EXISTS 'ixremex'@'127.0.0.1' IDENTIFIED BY 'ixremex';
GRANT ALL ON ixremex.* TO 'ixremex'@'localhost';
GRANT ALL ON ixremex.* TO 'ixremex'@'127.0.0.1';
USE ixremex;

CREATE TABLE IF NOT EXISTS Configuration (
  Id INT NOT NULL AUTO_INCREMENT,
  ModifiedDate DATETIME(6),
  PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS ConfigurationItem (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  Name VARCHAR(255),
  ModifiedDate DATETIME(6),
  ConfigurationId INT,
  TextValue TEXT,
  IntValue INT,
  FloatValue DOUBLE,
  DateValue DATETIME(6),
  PRIMARY KEY (Id),
  KEY IX_ConfigurationItem_ConfigurationId (ConfigurationId)
);

CREATE TABLE IF NOT EXISTS Service (
  Id INT NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255),
  ConfigurationId INT,
  PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS ReportService (
  Id INT NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
);

-- One row per ReportService, keyed by its id (one-to-one on the primary key).
CREATE TABLE IF NOT EXISTS HardwareConfiguration (
  ReportServiceId INT NOT NULL,
  CpuName VARCHAR(255),
  CpuCores INT,
  TotalMemory BIGINT,
  UpdatedDate DATETIME(6),
  PRIMARY KEY (ReportServiceId)
);

CREATE TABLE IF NOT EXISTS ServiceInstance (
  Id INT NOT NULL AUTO_INCREMENT,
  ServiceId INT,
  ReportServiceId INT,
  Status INT,
  StatusChangedDate DATETIME(6),
  ServiceState INT,
  ConfigurationId INT,
  PRIMARY KEY (Id),
  KEY IX_ServiceInstance_ServiceId (ServiceId)
);

-- Discriminator: 'MetricType' or 'CustomMetricType'.
CREATE TABLE IF NOT EXISTS MetricType (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  ValueType INT,
  Type INT,
  Name VARCHAR(255),
  UniqueIdentifier VARCHAR(255),
  PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS MeasuredMetric (
  Id INT NOT NULL AUTO_INCREMENT,
  ServiceInstanceId INT,
  MetricTypeId INT,
  PRIMARY KEY (Id),
  KEY IX_MeasuredMetric_ServiceInstanceId (ServiceInstanceId)
);

-- Discriminator: 'MetricDataSample', 'Numeric' or 'Log'.
CREATE TABLE IF NOT EXISTS MetricDataSample (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  SampleDate DATETIME(6),
  MeasuredMetricId INT,
  ResultClass INT,
  NumericValue DOUBLE,
  Message MEDIUMTEXT,
  LogLevelType INT,
  PRIMARY KEY (Id),
  KEY IX_MetricDataSample_MeasuredMetricId_SampleDate (MeasuredMetricId, SampleDate),
  KEY IX_MetricDataSample_SampleDate (SampleDate)
);

CREATE TABLE IF NOT EXISTS MetricsDataSamplesBackupRecord (
  Id INT NOT NULL AUTO_INCREMENT,
  DateFrom DATETIME(6),
  DateTo DATETIME(6),
  BlobKey VARCHAR(255),
  PRIMARY KEY (Id)
);

-- Discriminator: 'Command', 'ChangeState' or 'ConfigurationChanged'.
CREATE TABLE IF NOT EXISTS Command (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  ServiceInstanceId INT,
  CommandDate DATETIME(6),
  OperationType INT,
  PRIMARY KEY (Id),
  KEY IX_Command_ServiceInstanceId (ServiceInstanceId)
);

CREATE TABLE IF NOT EXISTS ComputedMetric (
  Id INT NOT NULL AUTO_INCREMENT,
  ValueType INT,
  PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS DecisionTreeConfiguration (
  Id INT NOT NULL AUTO_INCREMENT,
  ServiceInstanceId INT,
  Algorithm INT,
  OnlyNewIntervals TINYINT(1),
  TreeId INT,
  PRIMARY KEY (Id),
  KEY IX_DecisionTreeConfiguration_ServiceInstanceId (ServiceInstanceId)
);

CREATE TABLE IF NOT EXISTS DecisionTreeConfigurationMetricType (
  DecisionTreeConfigurationId INT NOT NULL,
  MetricTypeId INT NOT NULL,
  KEY IX_DTCMetricType_DecisionTreeConfigurationId (DecisionTreeConfigurationId)
);

CREATE TABLE IF NOT EXISTS DecisionTreeConfigurationComputedMetric (
  DecisionTreeConfigurationId INT NOT NULL,
  ComputedMetricId INT NOT NULL,
  KEY IX_DTCComputedMetric_DecisionTreeConfigurationId (DecisionTreeConfigurationId)
);

CREATE TABLE IF NOT EXISTS DecisionTreeData (
  Id INT NOT NULL AUTO_INCREMENT,
  TreeConfigurationId INT,
  Data LONGBLOB,
  Codification LONGBLOB,
  Metrics LONGBLOB,
  PRIMARY KEY (Id),
  KEY IX_DecisionTreeData_TreeConfigurationId (TreeConfigurationId)
);

CREATE TABLE IF NOT EXISTS IntervalBatch (
  Id INT NOT NULL AUTO_INCREMENT,
  StartDate DATETIME(6),
  EndDate DATETIME(6),
  CreateDate DATETIME(6),
  ServiceInstanceId INT,
  Processed TINYINT(1),
  PRIMARY KEY (Id),
  KEY IX_IntervalBatch_ServiceInstanceId (ServiceInstanceId)
);

-- INTERVAL is a reserved word: always quote this table name.
CREATE TABLE IF NOT EXISTS `Interval` (
  Id INT NOT NULL AUTO_INCREMENT,
  IntervalBatchId INT,
  StartDate DATETIME(6),
  EndDate DATETIME(6),
  ResultClass INT,
  PRIMARY KEY (Id),
  KEY IX_Interval_IntervalBatchId (IntervalBatchId)
);

CREATE TABLE IF NOT EXISTS EvaluatedSampleNotification (
  Id INT NOT NULL AUTO_INCREMENT,
  NotificationDate DATETIME(6),
  ResultClass VARCHAR(64),
  ServiceInstanceId INT,
  Shown TINYINT(1),
  PRIMARY KEY (Id),
  KEY IX_EvaluatedSampleNotification_ServiceInstanceId (ServiceInstanceId)
);

-- Fixed rows the code reads and never writes: one MetricType per standard
-- MetricValueType (Type: 0 = Numeric, 1 = Log) and one ComputedMetric per kind.
INSERT INTO MetricType (Discriminator, ValueType, Type)
SELECT 'MetricType', v.ValueType, v.Type
FROM (SELECT 0 AS ValueType, 0 AS Type
      UNION ALL SELECT 1, 0 UNION ALL SELECT 2, 0 UNION ALL SELECT 3, 0
      UNION ALL SELECT 4, 0 UNION ALL SELECT 5, 0 UNION ALL SELECT 6, 0
      UNION ALL SELECT 7, 0 UNION ALL SELECT 80, 0 UNION ALL SELECT 90, 1) v
WHERE NOT EXISTS (SELECT 1 FROM MetricType m
                  WHERE m.Discriminator = 'MetricType' AND m.ValueType = v.ValueType)
ORDER BY v.ValueType;

INSERT INTO ComputedMetric (ValueType)
SELECT v.ValueType
FROM (SELECT 0 AS ValueType UNION ALL SELECT 1) v
WHERE NOT EXISTS (SELECT 1 FROM ComputedMetric c WHERE c.ValueType = v.ValueType)
ORDER BY v.ValueType;
