-- Stand-in for the company's server: the tables and columns that the app's SQL reads, and the clockings it sends.
create table TEMPLATE_1005 (DOC_ID integer, CAREROOMSNAME text, CAREROOMSFORMERRESIDENT integer);
create table TEMPLATE_40030 (InternalAreasDescription text, InternalAreasSensor text, InternalAreasRefID integer);
create table TEMPLATE_1006 (DOC_ID integer, CARERSOnlineID text);
create table TEMPLATE_60197 (StaffClientXRefStaffId integer, StaffClientXRefClientId integer);
create table TEMPLATE_60157 (DOC_ID integer, DivisionDescription text);
create table CLOCKINGS (wandtime text, wandID text, buttonID text, direction text, latitude text, longitude text, geotime text, appid text, division text, rotaid text);

insert into TEMPLATE_1005 values (1, 'Gate 2', 0), (2, 'Main Office', 0), (3, 'Old Yard', 1), (4, 'Loading Bay', 0);
insert into TEMPLATE_40030 values ('North Depot', 'SENS-001', 1), ('North Depot', 'SENS-002', 2), ('South Works', 'SENS-003', 3), ('South Works', 'SENS-004', 4);
-- Staff 1001 works at sites 1 and 4 only; staff 1002 has no filter, so all sites.
insert into TEMPLATE_1006 values (10, '1001'), (11, '1002');
insert into TEMPLATE_60197 values (10, 1), (10, 4);
insert into TEMPLATE_60157 values (1, 'Rail'), (2, 'Civils');
