using System;
using System.Collections;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using UnityEngine;

/// <summary>
/// Uploads shared recordings to the recordings bucket. The S3 endpoint is the product's S3 host
/// unless the environment variable MELVOTRA_S3_ENDPOINT names another (an S3-compatible server);
/// MELVOTRA_S3_ACCESS_KEY and MELVOTRA_S3_SECRET_KEY give the credentials, anonymous without them.
/// Buckets are addressed in the path (endpoint/bucket/key), the form the shared URLs use.
/// </summary>
public class AWSS3Manager
{
    public static string bucketName = "melvotra-recordings";
    public static string bucketRegion = "eu-central-1";

    /// <summary>
    /// True while an upload runs; the share panel waits for it to turn false.
    /// </summary>
    public bool _uploading;

    private AmazonS3Client client;
    private CancellationTokenSource uploadCancellation;
    private bool lastUploadingSuccess;
    private int percentDone;

    public static string Endpoint =>
        Environment.GetEnvironmentVariable("MELVOTRA_S3_ENDPOINT") ?? "https://s3." + bucketRegion + ".amazonaws.com";

    public static bool HasCredentials => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELVOTRA_S3_ACCESS_KEY"));

    public static AmazonS3Client CreateClient(string region)
    {
        var config = new AmazonS3Config
        {
            ServiceURL = Endpoint,
            AuthenticationRegion = region,
            ForcePathStyle = true,
            // Plain request bodies without trailing checksums, which every S3-compatible server
            // accepts.
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
        };
        AWSCredentials credentials = HasCredentials
            ? new BasicAWSCredentials(Environment.GetEnvironmentVariable("MELVOTRA_S3_ACCESS_KEY"),
                Environment.GetEnvironmentVariable("MELVOTRA_S3_SECRET_KEY") ?? "")
            : new AnonymousAWSCredentials();
        return new AmazonS3Client(credentials, config);
    }

    /// <summary>
    /// False when the client cannot be built, e.g. for a malformed endpoint.
    /// </summary>
    public bool InitializeClient()
    {
        try
        {
            client = CreateClient(bucketRegion);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("AWSS3Manager: cannot create the S3 client: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// PUTs the local file to pathInS3 in the bucket and runs until the request ends.
    /// </summary>
    public IEnumerator UploadObjectCoroutine(string localFilePath, string pathInS3)
    {
        _uploading = true;
        lastUploadingSuccess = false;
        percentDone = 0;
        uploadCancellation = new CancellationTokenSource();

        var request = new PutObjectRequest
        {
            BucketName = bucketName,
            Key = pathInS3,
            FilePath = localFilePath,
            UseChunkEncoding = false
        };
        request.StreamTransferProgress += (sender, args) => percentDone = args.PercentDone;

        Task<PutObjectResponse> upload = client.PutObjectAsync(request, uploadCancellation.Token);
        while (!upload.IsCompleted)
        {
            yield return null;
        }

        if (upload.Status == TaskStatus.RanToCompletion)
        {
            lastUploadingSuccess = upload.Result.HttpStatusCode == HttpStatusCode.OK;
            percentDone = 100;
        }
        else
        {
            Debug.Log("AWSS3Manager: upload of " + pathInS3 + " failed: " + upload.Exception?.GetBaseException().Message);
        }
        _uploading = false;
    }

    public bool LastUploadingSuccess()
    {
        return lastUploadingSuccess;
    }

    /// <summary>
    /// Cancels a running upload; the share panel stops the upload coroutine right after, so the
    /// state is reset here.
    /// </summary>
    public void AbortUploadIfNeeded()
    {
        if (!_uploading)
        {
            return;
        }
        uploadCancellation.Cancel();
        lastUploadingSuccess = false;
        _uploading = false;
    }

    /// <summary>
    /// Progress of the current upload, 0 to 100.
    /// </summary>
    public int PercentDone()
    {
        return percentDone;
    }
}
