// Replacement of the AWS SDK for Unity (its callback form), not the SDK: a bucket is a folder
// under AmazonS3Client.Root on this machine, a key its file's relative path with '/'. Listing pages
// as S3 does; callbacks run on the engine's main thread, from the object UnityInitializer attached.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3.Model;
using UnityEngine;

namespace Amazon
{
    public static class UnityInitializer
    {
        internal static readonly ConcurrentQueue<Action> callbacks = new ConcurrentQueue<Action>();

        public static void AttachToGameObject(GameObject gameObject)
        {
            gameObject.AddComponent<MainThreadDispatcher>();
        }

        class MainThreadDispatcher : MonoBehaviour
        {
            void Update()
            {
                while (callbacks.TryDequeue(out var callback)) callback();
            }
        }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWebRequest }
        public static HttpClientOption HttpClient { get; set; }
    }
}

namespace Amazon.Runtime
{
    public class AmazonServiceResult<TRequest, TResponse>
    {
        public TRequest Request { get; internal set; }
        public TResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> result);
}

namespace Amazon.S3
{
    public sealed class S3CannedACL
    {
        public static readonly S3CannedACL PublicRead = new S3CannedACL();
    }

    public class AmazonS3Client
    {
        // Setting: the folder that holds one sub-folder per bucket.
        public static string Root = Path.Combine(Directory.GetCurrentDirectory(), "buckets");

        public void ListObjectsAsync(ListObjectsRequest request, AmazonServiceCallback<ListObjectsRequest, ListObjectsResponse> callback)
        {
            Run(request, callback, () =>
            {
                string bucket = Path.Combine(Root, request.BucketName);
                // In this stub a missing bucket gives DirectoryNotFoundException, whereas the SDK
                // gives an AmazonS3Exception with the NoSuchBucket error code.
                if (!Directory.Exists(bucket)) throw new DirectoryNotFoundException("NoSuchBucket: " + request.BucketName);
                var keys = Directory.GetFiles(bucket, "*", SearchOption.AllDirectories)
                    .Select(f => (key: Path.GetRelativePath(bucket, f).Replace('\\', '/'), file: f))
                    .Where(o => o.key.StartsWith(request.Prefix ?? "") && string.CompareOrdinal(o.key, request.Marker ?? "") > 0)
                    .OrderBy(o => o.key, StringComparer.Ordinal).ToList();
                var page = keys.Take(request.MaxKeys).Select(o => new S3Object { BucketName = request.BucketName, Key = o.key, Size = new FileInfo(o.file).Length }).ToList();
                // NextMarker is always set to the page's last key here, whereas S3's version 1
                // listing returns it only when a delimiter is given.
                return new ListObjectsResponse { S3Objects = page, IsTruncated = keys.Count > page.Count, NextMarker = page.Count > 0 ? page[page.Count - 1].Key : null };
            });
        }

        public void PutObjectAsync(PutObjectRequest request, AmazonServiceCallback<PutObjectRequest, PutObjectResponse> callback)
        {
            Run(request, callback, () =>
            {
                string file = Path.Combine(Root, request.BucketName, request.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // CannedACL is ignored here and the file is written with no access setting, unlike
                // S3, which applies the canned ACL to the object.
                using (var output = File.Create(file)) request.InputStream.CopyTo(output);
                return new PutObjectResponse();
            });
        }

        static void Run<TRequest, TResponse>(TRequest request, AmazonServiceCallback<TRequest, TResponse> callback, Func<TResponse> work)
        {
            Task.Run(() =>
            {
                var result = new AmazonServiceResult<TRequest, TResponse> { Request = request };
                try { result.Response = work(); }
                catch (Exception e) { result.Exception = e; }
                UnityInitializer.callbacks.Enqueue(() => callback(result));
            });
        }
    }
}

namespace Amazon.S3.Model
{
    public class S3Object
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public long Size { get; set; }
    }

    public class ListObjectsRequest
    {
        public string BucketName { get; set; }
        public string Prefix { get; set; }
        public string Marker { get; set; }
        public int MaxKeys { get; set; } = 1000;
    }

    public class ListObjectsResponse
    {
        public List<S3Object> S3Objects { get; set; } = new List<S3Object>();
        public bool IsTruncated { get; set; }
        public string NextMarker { get; set; }
    }

    public class PutObjectRequest
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public Stream InputStream { get; set; }
        public S3CannedACL CannedACL { get; set; }
    }

    public class PutObjectResponse { }
}
