/// <summary>
/// Three social networks, implicitly numbered 0 to 2 in declaration order.
/// </summary>
public enum SocialNetworkType
{
    Facebook,
    Twitter,
    Weibo
}
