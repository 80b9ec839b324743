// Stand-in for the AWS SDK's AmazonCognitoIdentityResult: named by AmazonCognitoIdentityCallback, no member is called.
namespace Amazon.CognitoIdentity
{
    public class AmazonCognitoIdentityResult<TResponse> { }
}
