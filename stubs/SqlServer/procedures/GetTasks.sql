-- SQL Server stand-in: the tasks with their task type's columns; @ID narrows them to one task, NULL lists all.
SELECT t.*, y.Name, y.Description, y.Category, y.Priority, y.Visible, y.TaskAssemblyBinding
FROM [Tasks] t JOIN [Task Types] y ON y.ID = t.TaskTypeID
WHERE @ID IS NULL OR t.ID = @ID
ORDER BY t.ID;
