/*
 * Installs a process-wide certificate check for ServicePointManager that accepts a server
 * certificate only when no SSL policy errors were reported.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;

class UnsafeSecurityPolicy
{   
    public static Boolean Validator(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors policyErrors)
    {
        return policyErrors == SslPolicyErrors.None;
    }
    
    public static void Instate()
    {
        // Replaces any callback already set.
        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Validator);
    }
}
