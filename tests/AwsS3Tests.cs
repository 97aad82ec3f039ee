/*
 * Tests the AwsS3 wrapper end to end, opening a fresh client per test and disposing it afterward.
 * Most tests write through the wrapper and read back through it, or through a plain AmazonS3Client
 * for metadata. The progress-bar test needs a WinForms message loop, so it runs the upload from
 * the form's Shown event and asserts only after Application.Run returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Amazon;
using Amazon.S3;
using Xunit;

namespace MTurkMania.AWS.S3.Wrapper.Tests
{
    // Runs against the S3 stand-in: stubs/s3.sh dotnet test tests
    public class AwsS3Tests
    {
        private static readonly string Bucket = Environment.GetEnvironmentVariable("S3_BUCKET") ?? "example-bucket";

        private static AwsS3 Connect() => new AwsS3("key", "secret", "eu-west-1", Bucket);

        [Fact]
        public async Task Connect_FromConfig_MatchesRegionWithoutCase()
        {
            // The upper-case region must still resolve; a successful upload shows the client
            // reached the bucket.
            var config = new AwsSetupConfig { UserName = "key", Password = "secret", RegionName = "EU-WEST-1", BucketName = Bucket };
            using (var s3 = new AwsS3(config))
            {
                Assert.True(await s3.UploadStringAsync("config.txt", "x"));
            }
        }

        [Fact]
        public void Connect_UnknownRegion_Throws()
        {
            // Assert.Throws matches the exact type, so the constructor must throw a plain
            // Exception, not a subclass.
            var error = Assert.Throws<Exception>(() => new AwsS3("key", "secret", "mars-1", Bucket));
            Assert.Contains("Region is invalid", error.Message);
        }

        [Fact]
        public async Task GetObjectList_HoldsEveryKey()
        {
            using (var s3 = Connect())
            {
                // 1001 keys exceed S3's 1000-key list page, so all of them appear only if
                // GetObjectList reads past the first page.
                for (int i = 0; i < 1001; i++)
                {
                    await s3.UploadStringAsync("list/" + i, "x");
                }
                var keys = await s3.GetObjectList();
                Assert.All(Enumerable.Range(0, 1001), i => Assert.Contains("list/" + i, keys));
            }
        }

        [Fact]
        public void UploadFileAsync_StoresFileWithPathAndFillsBar()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "file content");
            bool result = false;
            int barValue = 0;
            string content = null;
            using (var s3 = Connect())
            using (var form = new Form())
            {
                var bar = new ProgressBar();
                form.Controls.Add(bar);
                form.Shown += async (sender, e) =>
                {
                    try
                    {
                        result = await s3.UploadFileAsync("docs/a.txt", path, bar);
                        // The SDK raises progress in the background, so the last step may come after the upload.
                        for (int i = 0; i < 100 && bar.Value < 100; i++)
                        {
                            // Polls at most 100 times at 50 ms, about five seconds, stopping once
                            // the bar reaches 100.
                            await Task.Delay(50);
                        }
                        barValue = bar.Value;
                        content = await s3.GetStringObject("docs/a.txt");
                    }
                    finally
                    {
                        // Closing in finally ends Application.Run even if the upload throws, so
                        // the test cannot hang; the asserts below then see the defaults.
                        form.Close();
                    }
                };
                Application.Run(form);
            }
            Assert.True(result);
            Assert.Equal(100, barValue);
            Assert.Equal("file content", content);
            using (var client = new AmazonS3Client("key", "secret", RegionEndpoint.EUWest1))
            {
                // The upload must have stored the local file path as object metadata under this
                // name.
                Assert.Equal(path, client.GetObjectMetadata(Bucket, "docs/a.txt").Metadata["x-fa-file-path"]);
            }
        }

        [Fact]
        public async Task UploadStringAsync_StoresText_GetStringObjectReadsItBack()
        {
            using (var s3 = Connect())
            {
                Assert.True(await s3.UploadStringAsync("notes/hello.txt", "hello"));
                Assert.Equal("hello", await s3.GetStringObject("notes/hello.txt"));
            }
        }

        [Fact]
        public void GetBucket_GivesRegionName()
        {
            using (var s3 = Connect())
            {
                // The region comes back in the lowercase system name used by Connect.
                Assert.Equal("eu-west-1", s3.GetBucket(Bucket));
            }
        }

        [Fact]
        public void Dispose_ClosesClient()
        {
            var s3 = Connect();
            s3.Dispose();
            // Any call after Dispose must fail with ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => s3.GetBucket(Bucket));
        }
    }
}
