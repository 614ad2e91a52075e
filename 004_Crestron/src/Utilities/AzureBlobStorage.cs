namespace Crestron.Utilities
{
    using Microsoft.WindowsAzure.Storage;
    using Microsoft.WindowsAzure.Storage.Blob;
    using Microsoft.WindowsAzure.Storage.RetryPolicies;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Crestron.Utilities.Helpers;
    using Crestron.Utilities;
    using System.IO;
    using static Log;

    /// <summary>Azure Blob Storage helper class</summary>
    public class AzureBlobStorage
    {
        /// <summary>Constructor</summary>
        /// <param name="config"> microservice_configManagerLib object</param>
        /// <param name="log">ILoger object</param>
        public AzureBlobStorage(microservice_configManagerLib.IConfigManager config, ILog log)
        {
            // These are static, so the latest constructed instance's config and log serve every
            // instance.
            AzureBlobbStorageDIResolver.Config = config;
            AzureBlobbStorageDIResolver.Log = log;
        }

        /// <summary>
        /// Method for uploading a file in chunks to blob
        /// </summary>
        /// <param name="chunkStream">The file chunk stream to be uploaded</param>
        /// <param name="currentBlockId">BlockID of current chunk</param>
        /// <param name="containerName">Name of the container to be uploaded to</param>
        /// <param name="blobName">Name of the blob</param>
        /// <returns>Returns task object bool</returns>
        public async Task<bool> UploadChunkToBlobAsync(Stream chunkStream, int currentBlockId, string containerName, string blobName)
        {
            try
            {
                // Getting the reference also creates the container if needed and sets its public
                // access level, on every call.
                CloudBlockBlob blockBlob = GetCloudBlobReference(containerName, blobName);
                // Retries a failed request up to 3 times, 10 seconds apart.
                BlobRequestOptions blobReqOptions = new BlobRequestOptions
                {
                    RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(10), 3)
                };

                // The block id is the number padded to 4 digits, then UTF-8 bytes, then base64,
                // e.g. 7 -> "0007" -> "MDAwNw==". Azure requires all block ids of a blob to have
                // the same length, so this holds only for ids 0 to 9999; 10000 gives 5 digits. The
                // format must stay identical to the one used when committing.
                string blockId = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:D4}", currentBlockId)));
                // Upload a block asynchronously
                await blockBlob.PutBlockAsync(blockId, chunkStream, null, null, blobReqOptions, null);
                return true;
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// To make the container public
        /// </summary>
        /// <param name="container"></param>
        public static void SetPublicContainerPermissions(CloudBlobContainer container)
        {
            // Blob-level public access lets anyone read a blob by its URI without credentials, but
            // does not allow anonymous listing of the container.
            BlobContainerPermissions permissions = container.GetPermissions();
            permissions.PublicAccess = BlobContainerPublicAccessType.Blob;
            container.SetPermissions(permissions);
        }

        /// <summary>
        /// Method to get cloud reference of blbo
        /// </summary>
        /// <param name="containerName">Container name</param>
        /// <param name="blobName">Blob Name</param>
        /// <returns>Returns a cloud block blob refferece</returns>
        public CloudBlockBlob GetCloudBlobReference(string containerName, string blobName)
        {
            // Retrieve storage account from connection string
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(AzureBlobbStorageDIResolver.Config["StorageConnectionString"]);
            // Create the blob client
            CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();
            // Retrieve reference to a the specified container
            CloudBlobContainer cloudBlobContainer = cloudBlobClient.GetContainerReference(containerName);
            // Create the container if it doesn't already exist
            cloudBlobContainer.CreateIfNotExists();

            //make public
            SetPublicContainerPermissions(cloudBlobContainer);

            // Retrieve reference to the specified blob
            CloudBlockBlob blockBlob = cloudBlobContainer.GetBlockBlobReference(blobName);
            // Create or overwrite to mentioned blob name
            blockBlob.StreamWriteSizeInBytes = 1048576; // 1MB chunks 
            // 1048576 bytes is 1 MB, used for both upload write size and minimum download read
            // size.
            blockBlob.StreamMinimumReadSizeInBytes = 1048576; // 1MB chunks
            return blockBlob;
        }

        /// <summary>
        /// Like the blob reference, this creates the container if needed and makes its blobs
        /// publicly readable as a side effect.
        /// </summary>
        public CloudBlobContainer GetCloudContainerReference(string containerName)
        {
            // Retrieve storage account from connection string
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(AzureBlobbStorageDIResolver.Config["StorageConnectionString"]);
            // Create the blob client
            CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();
            // Retrieve reference to a the specified container
            CloudBlobContainer cloudBlobContainer = cloudBlobClient.GetContainerReference(containerName);
            // Create the container if it doesn't already exist
            cloudBlobContainer.CreateIfNotExists();

            //make public
            SetPublicContainerPermissions(cloudBlobContainer);

            return cloudBlobContainer;
        }


        public string GetCloudContainerUri(string containerName)
        {
            var container = GetCloudContainerReference(containerName);
            return container?.Uri?.AbsoluteUri;
        }

        /// <summary>
        /// Method for commiting all file chunks that are uploaded into the azure blonb
        /// </summary>
        /// <param name="startBlockId">starting block id</param>
        /// <param name="totalBlocks">total blocks(chunks) uploaded</param>
        /// <param name="containerName">Name of the container</param>
        /// <param name="blobName">Name of the blob</param>
        /// <returns>Returns a task object bool</returns>
        public async Task<bool> CommitAllChunksToBlobAsync(int startBlockId, int totalBlocks, string containerName, string blobName)
        {
            try
            {
                CloudBlockBlob blockBlob = GetCloudBlobReference(containerName, blobName);
                BlobRequestOptions blobReqOptions = new BlobRequestOptions
                {
                    RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(10), 3)
                };

                // Rebuilds the ids of blocks startBlockId to startBlockId+totalBlocks-1 in the
                // same format as the upload, e.g. start 0 with 3 blocks commits
                // "0000","0001","0002" in that order. The list order sets the blob's content
                // order, and uploaded blocks left out of the list are discarded. A negative
                // totalBlocks throws and is reported as false.
                List<string> blockList = Enumerable.Range(startBlockId, totalBlocks).ToList().ConvertAll(rangeElement => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:D4}", rangeElement))));

                // Convert BlockID to Base64 and commits them as a Set/List
                await blockBlob.PutBlockListAsync(blockList, null, blobReqOptions, null);
                return true;
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Method for uploading a file as stream to a blob
        /// </summary>
        /// <param name="fileStream">The file stream of the file being uploaded</param>
        /// <param name="containername">Name of the container to be uploaded to</param>
        /// <param name="blobName">Name of the blob</param>
        /// <returns>Returns a task object bool</returns>
        public async Task<bool> UploadFileToBlobAsync(Stream fileStream, string containername, string blobName)
        {
            try
            {
                CloudBlockBlob blockBlob = GetCloudBlobReference(containername, blobName);
                BlobRequestOptions blobReqOptions = new BlobRequestOptions
                {
                    RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(10), 3)
                };

                // Reads from the stream's current position and overwrites any existing blob of
                // that name.
                await blockBlob.UploadFromStreamAsync(fileStream, null, blobReqOptions, null);
                return true;
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Method for uploading a file as stream to a blob
        /// </summary>
        /// <param name="fileContent">The file content byte[] of the file being uploaded</param>
        /// <param name="containername">Name of the container to be uploaded to</param>
        /// <param name="blobName">Name of the blob</param>
        /// <returns>Returns a task object bool</returns>
        public async Task<bool> UploadFileToBlobAsync(byte[] fileContent, string containername, string blobName)
        {
            try
            {
                Stream stream = new MemoryStream(fileContent);
                // The inner overload catches its own failures, so this catch only sees errors from
                // wrapping the array, such as a null array.
                return await this.UploadFileToBlobAsync(stream, containername, blobName);
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        ///  Method for downloading a file from a blob as byte[]
        /// </summary>
        /// <param name="containername">Name of the container where the file is placed</param>
        /// <param name="blobName">Name of the blob</param>
        /// <returns>Returns a task object of a byte[]</returns>
        public async Task<byte[]> DownLoadFileFromBlobAsync(string containername, string blobName)
        {
            try
            {
                CloudBlockBlob blockBlob = GetCloudBlobReference(containername, blobName);
                BlobRequestOptions blobReqOptions = new BlobRequestOptions
                {
                    RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(10), 3)
                };

                using (MemoryStream targetStream = new MemoryStream())
                {
                    await blockBlob.DownloadToStreamAsync(targetStream, null, blobReqOptions, null);
                    // The whole blob is buffered in memory. A missing blob or any other failure
                    // yields null rather than an exception.
                    return targetStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Method for downloading a file from a blob as stream
        /// </summary>
        /// <param name="containername">Name of the container where the file is placed</param>
        /// <param name="blobName">Name of the blob</param>
        /// <returns>Returns a task object of a Stream, to download a stream you will have to finally dispose off the object</returns>
        public async Task<Stream> DownLoadFileStreamFromBlobAsync(string containername, string blobName)
        {
            try
            {
                CloudBlockBlob blockBlob = GetCloudBlobReference(containername, blobName);
                BlobRequestOptions blobReqOptions = new BlobRequestOptions
                {
                    RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(10), 3)
                };

                MemoryStream targetStream = new MemoryStream();
                await blockBlob.DownloadToStreamAsync(targetStream, null, blobReqOptions, null);
                // Rewound so the caller reads from the start. The caller owns the returned stream
                // and must dispose it.
                targetStream.Position = 0;
                return targetStream;
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get the blob uri
        /// </summary>
        /// <param name="containername">container name</param>
        /// <param name="blobName">blob name</param>
        /// <returns>Uri of the blob</returns>
        public Uri GetBlobUri(string containername, string blobName)
        {
            try
            {
                CloudBlockBlob blockBlob = GetCloudBlobReference(containername, blobName);
                // The URI is built locally and is returned whether or not the blob exists.
                return blockBlob.Uri;
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Method to delete a file asynchronously
        /// </summary>
        /// <param name="containername">The name of the container the file is located in</param>
        /// <param name="blobName">Name of the blob in the container</param>
        /// <returns>Returns a task object bool</returns>
        public async Task<bool> DeleteFileFromBlobAsync(string containername, string blobName)
        {
            try
            {
                CloudBlockBlob blockBlob = GetCloudBlobReference(containername, blobName);
                // Returns true also when the blob did not exist.
                await blockBlob.DeleteIfExistsAsync();
                return true;
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Method to delete a container asynchronously
        /// </summary>
        /// <param name="containerName">The Name of the container</param>
        /// <returns>Returns a task object bool</returns>
        public async Task<bool> DeleteBlobContainerAsync(string containerName)
        {
            try
            {
                // Retrieve storage account from connection string
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(AzureBlobbStorageDIResolver.Config["StorageConnectionString"]);
                // Create the blob client
                CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                // Retrieve reference to a the specified container
                CloudBlobContainer container = blobClient.GetContainerReference(containerName);
                // Unlike the other methods, this does not create the container. It returns false
                // when the container did not exist.
                return await container.DeleteIfExistsAsync();
            }
            catch (Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// This method updates the name of the blob. Internally it copies to new blob and deletes the old one
        /// </summary>
        /// <param name="containername">The name of the container</param>
        /// <param name="blobName">The old name of the blob</param>
        /// <param name="newFilename">New file name of the blob</param>
        /// <returns>True after successful update of the blob</returns>
        public async Task<bool> UpdateBlobName(string containername, string blobName, string newFilename)
        {
            try
            {
                CloudBlockBlob oldBlobReference = GetCloudBlobReference(containername, blobName);
                CloudBlockBlob newBlobReference = GetCloudBlobReference(containername, newFilename);

                // First see if the blob exists, then only rename
                bool blobExists = await oldBlobReference.ExistsAsync();

                // Check if the blob does not exist for new filename
                if (blobExists)
                    blobExists = !await newBlobReference.ExistsAsync();

                // The rename runs only when the old blob exists and the new name is free.
                // Otherwise nothing changes and the method still returns true.
                if (blobExists)
                {
                    // A server-side copy can finish later, so its state is polled once a second
                    // until it is no longer pending.
                    await newBlobReference.StartCopyAsync(oldBlobReference);
                    await newBlobReference.FetchAttributesAsync();
                    while (newBlobReference.CopyState != null && newBlobReference.CopyState.Status == CopyStatus.Pending)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        await newBlobReference.FetchAttributesAsync();
                    }

                    // If no copy state is reported, the copy is treated as successful.
                    if (newBlobReference.CopyState != null && newBlobReference.CopyState.Status != CopyStatus.Success)
                        return false;

                    // The old blob is deleted only after a successful copy, so a failed copy
                    // leaves it in place.
                    await oldBlobReference.DeleteIfExistsAsync();
                }

                return true;
            }
            catch(Exception ex)
            {
                AzureBlobbStorageDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Get the blob uri including a shared access signature
        /// </summary>
        /// <param name="container">container of the blob</param>
        /// <param name="blobName">blob name</param>
        /// <param name="policyName">stored access policy name, or null for a read-only signature valid for 24 hours</param>
        /// <returns>Uri of the blob with the SAS token</returns>
        public string GetBlobSasUri(CloudBlobContainer container, string blobName, string policyName = null)
        {
            string sasBlobToken;
            // Getting the reference is a local call. The passed container is not created or
            // changed here.
            CloudBlockBlob blob = container.GetBlockBlobReference(blobName);
            if (policyName == null)
            {
                // Without a stored policy, the signature grants read access only and expires 24
                // hours from now, UTC.
                SharedAccessBlobPolicy adHocPolicy = new SharedAccessBlobPolicy()
                {
                    SharedAccessExpiryTime = DateTime.UtcNow.AddHours(24),
                    Permissions = SharedAccessBlobPermissions.Read
                };

                sasBlobToken = blob.GetSharedAccessSignature(adHocPolicy);
            }
            else
            {
                // With a stored policy, permissions and expiry come from that policy on the
                // container, so they can be changed or revoked there.
                sasBlobToken = blob.GetSharedAccessSignature(null, policyName);
            }

            // The token is a query string that starts with "?", so plain concatenation gives a
            // usable URI.
            return blob.Uri?.ToString() + sasBlobToken;
        }

        /// <summary>
        /// Get the container uri including a shared access signature
        /// </summary>
        /// <param name="containerName">container name</param>
        /// <param name="storedPolicyName">stored access policy name, or null for a write and list signature valid for 24 hours</param>
        /// <returns>Uri of the container with the SAS token</returns>
        public string GetContainerSasUri(string containerName, string storedPolicyName = null)
        {
            string sasContainerToken;
            // This also creates the container if needed and makes its blobs publicly readable.
            CloudBlobContainer container = GetCloudContainerReference(containerName);
            if (storedPolicyName == null)
            {
                // The ad-hoc signature allows writing and listing, but not reading, for 24 hours
                // from now, UTC.
                SharedAccessBlobPolicy adHocSAS = new SharedAccessBlobPolicy()
                {
                    SharedAccessExpiryTime = DateTime.UtcNow.AddHours(24),
                    Permissions = SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List
                };

                sasContainerToken = container.GetSharedAccessSignature(adHocSAS, null);
            }
            else
            {
                sasContainerToken = container.GetSharedAccessSignature(null, storedPolicyName);
            }

            return container.Uri?.ToString() + sasContainerToken;
        }
    }
}
