-- IXREMEX report service database. Idempotent: safe to run again.
-- Tables match the NHibernate mappings in src/IXREMEX.ReportService.DataEntities/Mappings.
CREATE DATABASE IF NOT EXISTS ixremex_report CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'ixremex'@'localhost' IDENTIFIED BY 'ixremex';
CREATE USER IF NOT EXISTS 'ixremex'@'127.0.0.1' IDENTIFIED BY 'ixremex';
GRANT ALL ON ixremex_report.* TO 'ixremex'@'localhost';
GRANT ALL ON ixremex_report.* TO 'ixremex'@'127.0.0.1';
USE ixremex_report;

-- Discriminator: 'RegisteredServiceInstance' or 'RegisteredWindowsServiceInstance'.
CREATE TABLE IF NOT EXISTS RegisteredServiceInstance (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  ServiceInstanceId INT,
  CreatedDate DATETIME(6),
  ReponseTimeCheckUrl TEXT,
  ServiceName VARCHAR(255),
  PRIMARY KEY (Id),
  KEY IX_RegisteredServiceInstance_ServiceInstanceId (ServiceInstanceId)
);

-- Discriminator: 'Command', 'ChangeState' or 'ConfigurationChanged'.
CREATE TABLE IF NOT EXISTS Command (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  ServerCommandId INT,
  CommandDate DATETIME(6),
  RegisteredServiceInstanceId INT,
  OperationType INT,
  PRIMARY KEY (Id),
  KEY IX_Command_ServerCommandId (ServerCommandId)
);

-- Discriminator: 'MetricDataSample', 'Numeric' or 'Log'.
CREATE TABLE IF NOT EXISTS MetricDataSample (
  Id INT NOT NULL AUTO_INCREMENT,
  Discriminator VARCHAR(64) NOT NULL,
  SampleDate DATETIME(6),
  ServiceInstanceId INT,
  UniqueIdentifier VARCHAR(255),
  MetricValueType INT,
  NumericValue DOUBLE,
  Message MEDIUMTEXT,
  LogLevelType INT,
  PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS ReportServiceSettings (
  Id INT NOT NULL AUTO_INCREMENT,
  ReportServiceId INT,
  PRIMARY KEY (Id)
);
