-- Version 1 is the initial structure, a new empty database file included: the tables the
-- mappings use are created where absent, the reference rows seeded, and version 2 recorded.
CREATE TABLE IF NOT EXISTS Client (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(250));
CREATE TABLE IF NOT EXISTS Driver (Id INTEGER PRIMARY KEY AUTOINCREMENT, FirstName VARCHAR(100), LastName VARCHAR(100), Patronymic VARCHAR(100));
CREATE TABLE IF NOT EXISTS Truck (Id INTEGER PRIMARY KEY AUTOINCREMENT, LicensePlate VARCHAR(20), Make VARCHAR(100), Model VARCHAR(100), Load REAL);
CREATE TABLE IF NOT EXISTS RunPoint (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(250), DefaultCostPerTon REAL);
CREATE TABLE IF NOT EXISTS RunStatus (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(255));
CREATE TABLE IF NOT EXISTS ValueAddedTax (Id INTEGER PRIMARY KEY AUTOINCREMENT, BeginDate DATETIME, Value REAL);
CREATE TABLE IF NOT EXISTS Run (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date DATETIME,
    RegistrationDate DATETIME,
    LoadDescription VARCHAR(200),
    LoadTotalWeight REAL,
    CostPerTon REAL,
    DepartureId INTEGER REFERENCES RunPoint (Id),
    DestinationId INTEGER REFERENCES RunPoint (Id),
    ClientId INTEGER REFERENCES Client (Id),
    DriverId INTEGER REFERENCES Driver (Id),
    TruckId INTEGER REFERENCES Truck (Id),
    StatusId INTEGER REFERENCES RunStatus (Id));
CREATE TABLE IF NOT EXISTS MigrationHistory (Version INTEGER, AppliedOn DATETIME DEFAULT CURRENT_TIMESTAMP);

INSERT OR IGNORE INTO RunStatus (Id, Name) VALUES (1, 'Новый');
INSERT OR IGNORE INTO RunStatus (Id, Name) VALUES (2, 'Обработан');
-- The base rate: the VAT dialog hides the smallest rate and accepts no date on or before it.
INSERT INTO ValueAddedTax (BeginDate, Value) SELECT '1900-01-01 00:00:00', 18 WHERE NOT EXISTS (SELECT 1 FROM ValueAddedTax);

INSERT INTO MigrationHistory (Version) VALUES (2);
