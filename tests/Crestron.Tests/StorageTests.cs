using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Utilities;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Xunit;

namespace Crestron.Tests
{
    /// <summary>Blob and storage queue jobs against the Azurite server of <see cref="CloudFixture"/>.</summary>
    public class StorageTests
    {
        private readonly ListLog log = new ListLog();

        private static DictionaryConfig Settings(params string[] pairs)
        {
            var config = new DictionaryConfig();
            for (int i = 0; i < pairs.Length; i += 2) config.AppSettings[pairs[i]] = pairs[i + 1];
            return config;
        }

        [Fact]
        public async Task Blob_UploadsWholeAndInChunks_DownloadsRenamesAndDeletes()
        {
            var blobs = new AzureBlobStorage(Settings("StorageConnectionString", CloudFixture.Storage), log);
            var container = "files" + Guid.NewGuid().ToString("N");

            Assert.True(await blobs.UploadFileToBlobAsync(Encoding.UTF8.GetBytes("whole file"), container, "a.txt"));
            Assert.True(await blobs.UploadChunkToBlobAsync(new MemoryStream(Encoding.UTF8.GetBytes("first,")), 1, container, "b.txt"));
            Assert.True(await blobs.UploadChunkToBlobAsync(new MemoryStream(Encoding.UTF8.GetBytes("second")), 2, container, "b.txt"));
            Assert.True(await blobs.CommitAllChunksToBlobAsync(1, 2, container, "b.txt"));

            Assert.Equal("whole file", Encoding.UTF8.GetString(await blobs.DownLoadFileFromBlobAsync(container, "a.txt")));
            using (var reader = new StreamReader(await blobs.DownLoadFileStreamFromBlobAsync(container, "b.txt")))
                Assert.Equal("first,second", reader.ReadToEnd());
            // The container is made public and the signed uri reads the blob without the account key.
            using (var web = new WebClient())
            {
                Assert.Equal("whole file", web.DownloadString(blobs.GetBlobUri(container, "a.txt")));
                Assert.Equal("whole file", web.DownloadString(blobs.GetBlobSasUri(blobs.GetCloudContainerReference(container), "a.txt")));
            }

            Assert.True(await blobs.UpdateBlobName(container, "a.txt", "c.txt"));
            Assert.Null(await blobs.DownLoadFileFromBlobAsync(container, "a.txt"));
            Assert.True(await blobs.DeleteFileFromBlobAsync(container, "b.txt"));
            Assert.Equal(new[] { "c.txt" }, blobs.GetCloudContainerReference(container).ListBlobs().Select(b => b.Uri.Segments.Last()));
            Assert.True(await blobs.DeleteBlobContainerAsync(container));
        }

        /// <summary>Makes a fresh queue on the server and the settings that point the queue jobs at it.</summary>
        private static DictionaryConfig NewQueue(string prefix, out CloudQueue queue)
        {
            var name = prefix + Guid.NewGuid().ToString("N");
            queue = CloudStorageAccount.Parse(CloudFixture.Storage).CreateCloudQueueClient().GetQueueReference(name);
            queue.CreateIfNotExists();
            return Settings("AzureStorageConnectionString", CloudFixture.Storage, "storageQueueName", name, "QueueReqOptsServerTimeOut", "30",
                "RetryInterval", "1", "RetryCount", "1", "TimeToLive", "1", "StorageQueueMessageCount", "10", "TaskDelay", "100", "VisibilityTimeout", "1");
        }

        [Fact]
        public async Task StorageQueue_DeliversPushedAndUpdatedMessagesWhenDue_AndNotDeletedOnes()
        {
            var config = NewQueue("actions", out var queue);
            var client = new AzureQueueStorageClient(config, log);
            var received = new ConcurrentQueue<string>();
            var stop = new CancellationTokenSource();
            var listening = new AzureQueueStorageMessageHandler(config, log, m => { received.Enqueue(m); return Task.CompletedTask; }, stop.Token).Start();

            var updated = await client.PushMessageAsync(new { DeviceId = "d1", Action = "Reboot" }, DateTime.UtcNow.AddMinutes(1));
            var deleted = await client.PushMessageAsync(new { DeviceId = "d2", Action = "Reboot" }, DateTime.UtcNow.AddMinutes(1));
            var due = await client.PushMessageAsync(new { DeviceId = "d3", Action = "Reboot" }, DateTime.UtcNow.AddSeconds(1));
            Assert.NotNull(await client.UpdateMessageAsync(new { DeviceId = "d1", Action = "Update" }, DateTime.UtcNow.AddSeconds(1), updated.Id, updated.PopReceipt));
            Assert.True(await client.DeleteMessageAsync(deleted.Id, deleted.PopReceipt));
            Assert.NotNull(due);
            Assert.Null(await client.PushMessageAsync(new { DeviceId = "d4" }, DateTime.UtcNow.AddDays(10)));

            for (int i = 0; i < 100 && received.Count < 2; i++) await Task.Delay(100);
            await Task.Delay(500);
            stop.Cancel();
            Assert.True(await listening);

            Assert.Equal(new[] { "d1 Update", "d3 Reboot" }, received.Select(m => Newtonsoft.Json.Linq.JObject.Parse(m)).Select(j => j["DeviceId"] + " " + j["Action"]).OrderBy(s => s));
            queue.FetchAttributes();
            Assert.Equal(0, queue.ApproximateMessageCount);
        }

        [Fact]
        public async Task StorageQueue_KeepsAMessageWhoseHandlerFails()
        {
            var config = NewQueue("failing", out var queue);
            var tried = new TaskCompletionSource<bool>();
            var stop = new CancellationTokenSource();
            var listening = new AzureQueueStorageMessageHandler(config, log, m => { tried.TrySetResult(true); throw new InvalidOperationException("device busy"); }, stop.Token).Start();

            Assert.NotNull(await new AzureQueueStorageClient(config, log).PushMessageAsync(new { DeviceId = "d1", Action = "Reboot" }, DateTime.UtcNow.AddSeconds(1)));
            await Task.WhenAny(tried.Task, Task.Delay(10000));
            await Task.Delay(500);
            stop.Cancel();
            Assert.True(await listening);

            Assert.True(tried.Task.IsCompleted);
            queue.FetchAttributes();
            Assert.Equal(1, queue.ApproximateMessageCount);

            queue.Delete();
            Assert.False(await new AzureQueueStorageMessageHandler(config, log, m => Task.CompletedTask, CancellationToken.None).Start());
        }
    }
}
