-- Delete the message batches whose ExpiryDate has passed, with their items and contents.
-- @@@ is replaced by the current date and time.
DELETE FROM [dbo].[MessageContents] WHERE [MessageItem_MessageItemId] IN
    (SELECT [MessageItemId] FROM [dbo].[MessageItems] WHERE [MessageBatch_MessageBatchId] IN
        (SELECT [MessageBatchId] FROM [dbo].[MessageBatches] WHERE [ExpiryDate] < @@@));
DELETE FROM [dbo].[MessageItems] WHERE [MessageBatch_MessageBatchId] IN
    (SELECT [MessageBatchId] FROM [dbo].[MessageBatches] WHERE [ExpiryDate] < @@@);
DELETE FROM [dbo].[MessageBatchContents] WHERE [MessageBatch_MessageBatchId] IN
    (SELECT [MessageBatchId] FROM [dbo].[MessageBatches] WHERE [ExpiryDate] < @@@);
DELETE FROM [dbo].[MessageBatches] WHERE [ExpiryDate] < @@@;
