/*
 * Declares ProgressDelegate, a callback that receives three long counts (bytes, totalBytes and
 * totalBytesExpected) and returns nothing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Java.Lang;
using Java.Net;
using Java.IO;
using Java.Security;
using Java.Security.Spec;
using Java.Security.Cert;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Java.Nio;
using Microsoft.AppCenter.Crashes;

namespace ModernHttpClient
{
	public delegate void ProgressDelegate(long bytes, long totalBytes, long totalBytesExpected);
}
