/*
 * Holds the credentials, region and bucket name that AwsS3 takes when constructed.
 */
namespace MTurkMania.AWS.S3.Wrapper
{
    public class AwsSetupConfig
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string RegionName { get; set; }

        public string BucketName { get; set; }
    }
}
