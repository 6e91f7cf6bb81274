-- parameters: @TableName
-- SQL Server stand-in: the column collations that SqlBulkCopy asks for before a bulk load.
SELECT cid + 1 AS colid, name,
       CASE WHEN lower(type) LIKE '%char%' OR lower(type) LIKE '%text%' THEN x'0904D00034' END AS tds_collation,
       CASE WHEN lower(type) LIKE '%char%' OR lower(type) LIKE '%text%' THEN 'SQL_Latin1_General_CP1_CI_AS' END AS collation_name
FROM pragma_table_info(ltrim(replace(replace(replace(replace(@TableName, '[dbo]', ''), '[', ''), ']', ''), 'dbo.', ''), '.'))
ORDER BY cid;
