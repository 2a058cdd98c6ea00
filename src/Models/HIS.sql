-- The tables of the hospital information system's database that HISController reads, in their
-- plainest form (the schema of Web.config's DatabaseSchema; the MDB stand-in applies this script
-- to a new database file).
create table p_dmkhoaphongbenhvien (
  idkhoaphong number(10) not null primary key,
  tenkhoaphong varchar2(255)
);
create table p_benhandt (
  maql number(18) not null primary key,
  mabn varchar2(20),
  ngay date,
  idkhoaphong number(10),
  mmyy varchar2(4),
  loaiba number(2),
  done number(2)
);
