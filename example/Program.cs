/*
 * Uploads a file to S3 with a progress bar tracking it, stores a text note beside it and reads it
 * back, prints what GetBucket returns and every listed key, then closes.
 */
using System;
using System.Windows.Forms;
using MTurkMania.AWS.S3.Wrapper;

namespace Example
{
    // Example.exe <access key> <secret> <region> <bucket> <key> <file>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var config = new AwsSetupConfig { UserName = args[0], Password = args[1], RegionName = args[2], BucketName = args[3] };
            using (var s3 = new AwsS3(config))
            using (var form = new Form())
            {
                var bar = new ProgressBar();
                form.Controls.Add(bar);
                // Work starts on Shown so the message loop is running and the bar can repaint;
                // closing the form ends Application.Run, and the using blocks then dispose the
                // form and client.
                form.Shown += async (sender, e) =>
                {
                    Console.WriteLine(s3.GetBucket(args[3]));
                    Console.WriteLine(await s3.UploadFileAsync(args[4], args[5], bar));
                    // For key "photo.jpg" the note goes to "photo.jpg.txt".
                    await s3.UploadStringAsync(args[4] + ".txt", "Uploaded " + args[5]);
                    Console.WriteLine(await s3.GetStringObject(args[4] + ".txt"));
                    foreach (var key in await s3.GetObjectList())
                    {
                        Console.WriteLine(key);
                    }
                    form.Close();
                };
                Application.Run(form);
            }
        }
    }
}
