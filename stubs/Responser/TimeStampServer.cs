// Stand-in for an RFC 3161 timestamp server (such as the TSA proxy PdfUtility uses): answers a
// timestamp query with a token over the query's imprint, signed by a TSA certificate made at start.
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace Responser
{
    internal static class TimeStampServer
    {
        private static TimeStampResponseGenerator _Generator;
        private static long _Serial;

        public static void Init()
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keys = gen.GenerateKeyPair();
            var certGen = new X509V3CertificateGenerator();
            var name = new X509Name("CN=Responser TSA, O=Testovaci Organizace");
            certGen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certGen.SetIssuerDN(name);
            certGen.SetSubjectDN(name);
            certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certGen.SetPublicKey(keys.Public);
            // A TSA certificate must carry id-kp-timeStamping as its only, critical, extended key usage.
            certGen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            X509Certificate cert = certGen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));

            var tokenGen = new TimeStampTokenGenerator(keys.Private, cert, TspAlgorithms.Sha256, "1.2.203.49207.1");
            tokenGen.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { cert }));
            _Generator = new TimeStampResponseGenerator(tokenGen, TspAlgorithms.Allowed);
        }

        public static byte[] Respond(byte[] query)
        {
            var request = new TimeStampRequest(query);
            lock (_Generator)
            {
                return _Generator.Generate(request, BigInteger.ValueOf(++_Serial), DateTime.UtcNow).GetEncoded();
            }
        }
    }
}
