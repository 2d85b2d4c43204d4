using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using JallaRio.ServiceClient.ChatService;

namespace UUNI.Azure
{
    /// <summary>
    /// Blob and table storage reached through shared access signature (SAS) addresses: plain
    /// REST requests; the callbacks run on the main loop (see Http).
    /// </summary>
    public static class AzureStorage
    {
        private const string StorageVersion = "2019-02-02";

        /// <summary>
        /// Downloads the blob that the SAS address names.
        /// </summary>
        public static void DownloadBlobBySas(string blobSasUri, HttpOperationCompleted callback)
        {
            Http.Send(NewRequest(HttpMethod.Get, new Uri(blobSasUri)), callback);
        }

        /// <summary>
        /// Downloads the blob blobName of the container that the SAS address names.
        /// </summary>
        public static void DownloadBlobBySas(string containerSasUri, string blobName, HttpOperationCompleted callback)
        {
            Http.Send(NewRequest(HttpMethod.Get, BlobUri(containerSasUri, blobName)), callback);
        }

        /// <summary>
        /// Writes the text (UTF-8) as the block blob that the SAS address names.
        /// </summary>
        public static void UploadBlobBySas(string blobSasUri, string content, HttpOperationCompleted callback)
        {
            Http.Send(NewBlobUpload(new Uri(blobSasUri), content), callback);
        }

        /// <summary>
        /// Writes the text (UTF-8) as the block blob blobName of the container that the SAS
        /// address names.
        /// </summary>
        public static void UploadBlobBySas(string containerSasUri, string blobName, string content, HttpOperationCompleted callback)
        {
            Http.Send(NewBlobUpload(BlobUri(containerSasUri, blobName), content), callback);
        }

        /// <summary>
        /// Inserts the entity (JSON with PartitionKey and RowKey) into the table that the SAS
        /// address names.
        /// </summary>
        public static void InsertTableBySas(string tableSasUri, string content, HttpOperationCompleted callback)
        {
            Http.Send(NewTableRequest(HttpMethod.Post, new Uri(tableSasUri), content), callback);
        }

        /// <summary>
        /// Inserts the entity, or merges it into the one there, at the entity address
        /// Table(PartitionKey='..',RowKey='..')?sas.
        /// </summary>
        public static void InsertOrMergeTableBySas(string entitySasUri, string content, HttpOperationCompleted callback)
        {
            Http.Send(NewTableRequest(new HttpMethod("MERGE"), new Uri(entitySasUri), content), callback);
        }

        private static Uri BlobUri(string containerSasUri, string blobName)
        {
            var builder = new UriBuilder(containerSasUri);
            builder.Path = builder.Path.TrimEnd('/') + "/" + blobName;
            return builder.Uri;
        }

        private static HttpRequestMessage NewRequest(HttpMethod method, Uri uri)
        {
            var request = new HttpRequestMessage(method, uri);
            request.Headers.Add("x-ms-version", StorageVersion);
            return request;
        }

        private static HttpRequestMessage NewBlobUpload(Uri uri, string content)
        {
            HttpRequestMessage request = NewRequest(HttpMethod.Put, uri);
            request.Headers.Add("x-ms-blob-type", "BlockBlob");
            request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return request;
        }

        private static HttpRequestMessage NewTableRequest(HttpMethod method, Uri uri, string content)
        {
            HttpRequestMessage request = NewRequest(method, uri);
            request.Headers.Accept.ParseAdd("application/json;odata=nometadata");
            request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return request;
        }
    }
}
