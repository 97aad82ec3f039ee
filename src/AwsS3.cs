/*
 * Wraps one S3 client bound to a single bucket, built from credentials and a region system name
 * that must match a known endpoint. The methods list every key in the bucket, upload a file or a
 * string, read an object back as text, and look up a bucket's location. File uploads report
 * progress through the shared ProgressBar property, which the upload event handler updates and
 * marshals to the UI thread when needed. Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace MTurkMania.AWS.S3.Wrapper
{
    public class AwsS3 : IDisposable
    {
        public AwsS3(AwsSetupConfig config) : this(config.UserName, config.Password, config.RegionName, config.BucketName)
        {
        }

        public AwsS3(string accessKey, string accessSecret, string bucketRegion, string bucketName)
        {
            // Matching is case-insensitive on the endpoint's system name, so "US-EAST-1" finds
            // us-east-1; a name with no match leaves region null.
            var region = RegionEndpoint.EnumerableAllRegions.Where(x => x.SystemName.Equals(bucketRegion, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (region == null)
            {
                throw new Exception("Unable to intitalize Class, Region is invalid");
            }

            _client = new AmazonS3Client(accessKey, accessSecret, region);
            _bucketName = bucketName;
        }

        public async Task<List<string>> GetObjectList()
        {
            var request = new ListObjectsV2Request()
            {
                BucketName = _bucketName
            };

            var keys = new List<string>();
            ListObjectsV2Response result;
            // Each page's continuation token is fed into the next request until a response is no
            // longer truncated, so keys from all pages end up in one list.
            do
            {
                result = await _client.ListObjectsV2Async(request);
                keys.AddRange(result.S3Objects.Select(x => x.Key));
                request.ContinuationToken = result.NextContinuationToken;
            } while (result.IsTruncated);

            return keys;
        }

        public void OnUploadProgress(object sender, StreamTransferProgressArgs args)
        {
            // Transfer progress events can fire off the UI thread, and a WinForms control may only
            // be changed on its own thread, so Invoke runs the update there.
            if (ProgressBar.InvokeRequired)
            {
                ProgressBar.Invoke(new MethodInvoker(() =>
                {
                    ProgressBar.Value = args.PercentDone;
                }));
            }
            else
            {
                ProgressBar.Value = args.PercentDone;
            }
        }

        public ProgressBar ProgressBar { get; set; }

        public async Task<bool> UploadFileAsync(string keyName, string filePath, ProgressBar progressBar)
        {
            // The progress handler reads this shared property, so starting a second upload
            // redirects progress from any upload still running to the new bar.
            ProgressBar = progressBar;

            var request = new PutObjectRequest()
            {
                BucketName = _bucketName,
                Key = keyName,
                FilePath = filePath,
                CannedACL = S3CannedACL.PublicRead
            };

            request.StreamTransferProgress += OnUploadProgress;

            // The local source path is stored as object metadata alongside the uploaded content.
            request.Metadata.Add("x-fa-file-path", filePath);
            PutObjectResponse response = await _client.PutObjectAsync(request);

            // Success is judged only by an HTTP 200 status code.
            return response.HttpStatusCode == HttpStatusCode.OK;
        }

        public async Task<bool> UploadStringAsync(string keyName, string value)
        {
            var request = new PutObjectRequest()
            {
                BucketName = _bucketName,
                Key = keyName,
                ContentBody = value
            };

            PutObjectResponse response = await _client.PutObjectAsync(request);

            return response.HttpStatusCode == HttpStatusCode.OK;
        }

        public async Task<string> GetStringObject(string keyName)
        {
            var request = new GetObjectRequest()
            {
                BucketName = _bucketName,
                Key = keyName
            };

            // The stacked using blocks dispose the reader, then the stream, then the response once
            // the whole body has been read as text.
            using (var response = await _client.GetObjectAsync(request))
            using (System.IO.Stream responseStream = response.ResponseStream)
            using (var reader = new System.IO.StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
        }

        public string GetBucket(string bucketName)
        {
            // This is a blocking call and can query any bucket name, not only the one this
            // instance was built with; a non-200 status returns an empty string.
            var response = _client.GetBucketLocation(bucketName);
            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                return "";
            }
            else
            {
                return response.Location.Value;
            }

        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private readonly string _bucketName;

        private readonly AmazonS3Client _client;
    }
}
