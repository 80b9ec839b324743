namespace Amazon.CognitoIdentity
{
    /// <summary>
    /// Delegate for custom callbacks for Amazon Cognito Identity operations.
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    /// <param name="result"></param>
    public delegate void AmazonCognitoIdentityCallback<TResponse>(AmazonCognitoIdentityResult<TResponse> result);
}
