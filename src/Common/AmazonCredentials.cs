/*
 * Holds the access key pair and the region that AWS clients are built from; only the two
 * constructors set these properties.
 */
namespace CaldeDor.Amazon
{
    /// <summary>
    /// The access keys and the region that an AWS client is made with.
    /// </summary>
    public class AmazonCredentials
    {
        public AmazonCredentials(string accessKeyId, string secretKeyId, string regionEndpoint)
        {
            AwsAccessKeyId = accessKeyId;
            SecretKeyId = secretKeyId;
            // GetBySystemName resolves a name such as "us-east-1" to the SDK's region object.
            RegionEndpoint = global::Amazon.RegionEndpoint.GetBySystemName(regionEndpoint);
        }

        /// <summary>
        /// Copies all three values from another instance.
        /// </summary>
        public AmazonCredentials(AmazonCredentials credentials)
        {
            AwsAccessKeyId = credentials.AwsAccessKeyId;
            SecretKeyId = credentials.SecretKeyId;
            RegionEndpoint = credentials.RegionEndpoint;
        }

        public string AwsAccessKeyId { get; private set; }
        public string SecretKeyId { get; private set; }
        public global::Amazon.RegionEndpoint RegionEndpoint { get; private set; }
    }
}
