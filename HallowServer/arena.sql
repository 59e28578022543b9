-- The server's database: Init opens `arena`, and ClientWrapper.Login reads column 0 of `accounts`
-- as the user id and column 1 as the name. Passwords are stored as Filters.md5 gives them (MD5 hex).
CREATE DATABASE IF NOT EXISTS arena;
USE arena;
CREATE TABLE IF NOT EXISTS accounts (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(32) NOT NULL UNIQUE,
    password CHAR(32) NOT NULL
);
-- The test account that the login screen announces.
INSERT IGNORE INTO accounts (username, password) VALUES ('test', MD5('test'));
