-- Stand-in for the SQL Server stored procedures that VALVINOR.BAL calls, written for MariaDB.
delimiter //
create procedure sp_Pager2005(in tblName varchar(255), in strGetFields varchar(1000), in strWhere varchar(4000),
  in strOrder varchar(1000), in pageSize int, in pageIndex int, in doCount boolean, inout recordCount int)
begin
  declare w text default if(strWhere is null or strWhere = '', '', concat(' where ', strWhere));
  if coalesce(doCount, 0) then
    set @pager_sql = concat('select count(*) into @pager_count from ', tblName, w);
    prepare s from @pager_sql; execute s; deallocate prepare s;
    set recordCount = @pager_count;
  else
    set @pager_sql = concat('select ', coalesce(strGetFields, '*'), ' from ', tblName, w,
      if(strOrder is null or strOrder = '', '', concat(' order by ', strOrder)),
      ' limit ', coalesce(pageSize, 10), ' offset ', (coalesce(pageIndex, 1) - 1) * coalesce(pageSize, 10));
    prepare s from @pager_sql; execute s; deallocate prepare s;
  end if;
end//
create procedure sp_tblsum(in tblName varchar(255), in strGetFields varchar(1000), in strWhere varchar(4000))
begin
  set @sum_sql = concat('select ', strGetFields, ' from ', tblName,
    if(strWhere is null or strWhere = '', '', concat(' where ', strWhere)));
  prepare s from @sum_sql; execute s; deallocate prepare s;
end//
delimiter ;
