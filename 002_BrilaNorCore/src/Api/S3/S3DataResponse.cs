namespace BrilaNor.Core.Api.S3
{
    public class S3DataResponse
    {
        public byte[] Data { get; set; }
    }
}
