using System;
using Amazon.S3;

// A bucket of the launcher's and the S3 client that reads it (scene values of S3Loader).
[Serializable]
public class S3KEY
{
    public string S3BucketName;
    public AmazonS3Client Client = new AmazonS3Client();
}
