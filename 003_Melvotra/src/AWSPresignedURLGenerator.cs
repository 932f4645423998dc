using System;
using Amazon.S3;
using Amazon.S3.Model;

/// <summary>
/// Signs the stored link of a shared recording, so the player can stream it from the private
/// bucket for a while. The link points at the configured S3 endpoint (see AWSS3Manager).
/// </summary>
public static class AWSPresignedURLGenerator
{
    private static readonly TimeSpan LinkLifetime = TimeSpan.FromHours(1);

    /// <summary>
    /// The link may name the bucket in its path (endpoint/bucket/key), as shared links do, or in
    /// its host; the rest of the path is the object key.
    /// </summary>
    public static string GenerateWithURI(string region, string bucket, string objectURI)
    {
        string path = Uri.UnescapeDataString(new Uri(objectURI).AbsolutePath).TrimStart('/');
        string key = path.StartsWith(bucket + "/", StringComparison.Ordinal) ? path.Substring(bucket.Length + 1) : path;

        // Anonymous access cannot sign; the bucket is then read without a signature.
        if (!AWSS3Manager.HasCredentials)
            return AWSS3Manager.Endpoint.TrimEnd('/') + "/" + bucket + "/" + Uri.EscapeDataString(key).Replace("%2F", "/");

        using (AmazonS3Client client = AWSS3Manager.CreateClient(region))
        {
            return client.GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = bucket,
                Key = key,
                Verb = HttpVerb.GET,
                Expires = DateTime.UtcNow.Add(LinkLifetime),
                Protocol = AWSS3Manager.Endpoint.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? Protocol.HTTP : Protocol.HTTPS
            });
        }
    }
}
