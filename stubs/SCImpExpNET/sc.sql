-- Stand-in for the SC server's database: the tables and columns that the SC import/export
-- stand-in (SCImpExpNET.cs) reads and writes. Load as root: mysql < stubs/SCImpExpNET/sc.sql
CREATE DATABASE IF NOT EXISTS sc;
CREATE USER IF NOT EXISTS 'sc'@'localhost' IDENTIFIED BY 'sc';
CREATE USER IF NOT EXISTS 'sc'@'127.0.0.1' IDENTIFIED BY 'sc';
GRANT ALL ON sc.* TO 'sc'@'localhost';
GRANT ALL ON sc.* TO 'sc'@'127.0.0.1';
USE sc;
CREATE TABLE IF NOT EXISTS Customer (CustomerID INT AUTO_INCREMENT PRIMARY KEY,
  CustomerIDExt VARCHAR(20) UNIQUE, CompanyLastname VARCHAR(100));
CREATE TABLE IF NOT EXISTS Supplier (SupplierID INT AUTO_INCREMENT PRIMARY KEY,
  SupplierIDExt VARCHAR(20) UNIQUE, SupplierDescription VARCHAR(100));
CREATE TABLE IF NOT EXISTS Employee (EmployeeID INT AUTO_INCREMENT PRIMARY KEY,
  EmployeeIDExt VARCHAR(20));
CREATE TABLE IF NOT EXISTS Assignment (AssignmentID INT AUTO_INCREMENT PRIMARY KEY,
  AssignmentIDExt VARCHAR(20));
CREATE TABLE IF NOT EXISTS Schedule (ScheduleID INT AUTO_INCREMENT PRIMARY KEY,
  ScheduleIDExt VARCHAR(20), Description VARCHAR(100), StartTime DATETIME, EndTime DATETIME,
  EmployeeID INT, AssignmentID INT);
