-- The example's table and a few rows. start.sh loads it into App_Data/Example.db.
CREATE TABLE Products (
  ProductID INTEGER PRIMARY KEY AUTOINCREMENT,
  Name NVARCHAR(50) NOT NULL,
  Category NVARCHAR(30) NOT NULL,
  Price MONEY NOT NULL
);
INSERT INTO Products (Name, Category, Price) VALUES
  ('Hammer', 'Tools', 12.50),
  ('Screwdriver', 'Tools', 4.75),
  ('Wrench', 'Tools', 9.90),
  ('Saw', 'Tools', 18.00),
  ('Rake', 'Garden', 15.25),
  ('Shovel', 'Garden', 21.00),
  ('Hose', 'Garden', 27.40),
  ('Gloves', 'Garden', 6.30),
  ('Lamp', 'Home', 34.99),
  ('Rug', 'Home', 49.00),
  ('Kettle', 'Home', 22.10),
  ('Clock', 'Home', 17.60);
