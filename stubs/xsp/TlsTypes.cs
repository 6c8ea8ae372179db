// Stands in for the five Mono.Security.Protocol.Tls types that Debian's xsp4 4.2 references and Mono 6
// removed from Mono.Security. build.sh retargets xsp4's references to this assembly so that it loads;
// plain HTTP never calls them, and asking xsp4 for TLS (--https) fails with NotSupportedException.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

[assembly: System.Reflection.AssemblyVersion ("1.0.0.0")]

namespace Mono.Security.Protocol.Tls
{
	[Flags]
	public enum SecurityProtocolType
	{
		Default = -1073741824,
		Ssl2 = 12,
		Ssl3 = 48,
		Tls = 192
	}

	public delegate AsymmetricAlgorithm PrivateKeySelectionCallback (X509Certificate certificate, string targetHost);

	public delegate bool CertificateValidationCallback (X509Certificate certificate, int[] certificateErrors);

	public abstract class SslStreamBase : Stream
	{
		public int CipherStrength { get { return 0; } }
		public int KeyExchangeStrength { get { return 0; } }
	}

	public class SslServerStream : SslStreamBase
	{
		public SslServerStream (Stream stream, X509Certificate serverCertificate, bool clientCertificateRequired, bool ownsStream)
		{
			// Mono.Security's SslServerStream starts a TLS server session over the given stream;
			// this stub's constructor always throws, so no instance exists and none of its members
			// below ever run.
			throw new NotSupportedException ("TLS is not available in this xsp4 build; serve plain HTTP.");
		}

		public PrivateKeySelectionCallback PrivateKeyCertSelectionDelegate { get; set; }
		public CertificateValidationCallback ClientCertValidationDelegate { get; set; }

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException (); } }
		public override long Position { get { throw new NotSupportedException (); } set { throw new NotSupportedException (); } }
		public override void Flush () { }
		public override int Read (byte[] buffer, int offset, int count) { throw new NotSupportedException (); }
		public override long Seek (long offset, SeekOrigin origin) { throw new NotSupportedException (); }
		public override void SetLength (long value) { throw new NotSupportedException (); }
		public override void Write (byte[] buffer, int offset, int count) { throw new NotSupportedException (); }
	}
}
