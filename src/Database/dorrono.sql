-- Replacement of the vendor's database schema (SQL Server) for PostgreSQL: only the tables and columns the jobs touch.
-- Names are written in capitals and unquoted, so PostgreSQL folds them (to lower case); all SQL of the stubs writes them unquoted too.
-- Re-runnable: each table is dropped and created anew.

DROP TABLE IF EXISTS USERS;
CREATE TABLE USERS
(
    NAME          varchar(128) PRIMARY KEY,
    RIGHTS        integer NOT NULL DEFAULT 2,
    PRINCIPLE_ID  integer,
    RANGE_ID      integer,
    CALCPRINCIPLE varchar(128)
);

DROP TABLE IF EXISTS USERSGROUPATTRIBUTE;
CREATE TABLE USERSGROUPATTRIBUTE
(
    PRINCIPLE_ID   integer NOT NULL,
    ATTRIBUTE      varchar(128) NOT NULL,
    ATTRIBUTEVALUE varchar(256),
    PRIMARY KEY (PRINCIPLE_ID, ATTRIBUTE)
);

-- the orders
DROP TABLE IF EXISTS PROADMIN;
CREATE TABLE PROADMIN
(
    ID          integer PRIMARY KEY,
    NAME        varchar(256) NOT NULL,
    TYPE        integer NOT NULL DEFAULT 0,
    CMS_PROCESS integer NOT NULL DEFAULT 0,
    CHECKFLAG   integer NOT NULL DEFAULT 0
);

-- order number ranges: the next order id is PREFIX + NEXTNUMBER while NEXTNUMBER <= LASTNUMBER
DROP TABLE IF EXISTS ORDERRANGE;
CREATE TABLE ORDERRANGE
(
    ID         integer PRIMARY KEY,
    PREFIX     varchar(32) NOT NULL DEFAULT '',
    NEXTNUMBER integer NOT NULL,
    LASTNUMBER integer NOT NULL
);

-- CMS incidents of the orders (no foreign key: CheckForCorruptedData removes those whose order is gone)
DROP TABLE IF EXISTS CMSINCIDENT;
CREATE TABLE CMSINCIDENT
(
    ORDER_ID      integer NOT NULL,
    ORDER_NAME    varchar(256),
    CALCPRINCIPLE varchar(128),
    CREATED       timestamp NOT NULL DEFAULT LOCALTIMESTAMP
);

-- calculation schemes
DROP TABLE IF EXISTS CALCSHEME;
CREATE TABLE CALCSHEME
(
    ID            integer PRIMARY KEY,
    NAME          varchar(128) NOT NULL,
    INITPRICEMODE integer NOT NULL DEFAULT 0
);
