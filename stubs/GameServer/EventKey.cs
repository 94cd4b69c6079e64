// The stand-in event host's RSA key pair (the live host's is not here): the server (Events.cs) decrypts Bark's events with it; the start (stubs/Player, which links this file) gives Bark its public half.
namespace GameServer
{
    internal static class EventKey
    {
        public const string Public = "<RSAKeyValue><Modulus>vfAyKyT/i/I7TLW1v/vDPDqOh2lAwTGy5oxwzCHfSZCsDtB863Msgvvnc+Zzny1OCLUWux1CXNGyrULe+NPgmT/LSHnzSjJWhecKKHsCydycBL9Wr7QxZ0+p2fEnCxRbTOGsCXNpGze6CLjGRIXC6/yEXYpvVCUCXDaHVDURWc8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string Pair = "<RSAKeyValue><Modulus>vfAyKyT/i/I7TLW1v/vDPDqOh2lAwTGy5oxwzCHfSZCsDtB863Msgvvnc+Zzny1OCLUWux1CXNGyrULe+NPgmT/LSHnzSjJWhecKKHsCydycBL9Wr7QxZ0+p2fEnCxRbTOGsCXNpGze6CLjGRIXC6/yEXYpvVCUCXDaHVDURWc8=</Modulus><Exponent>AQAB</Exponent><P>8plIhshioGvPbWsdi328ccyMABerX12c58u9GJEpg0Z8j05xeTkyiJWum82f3wS/RYtJugwwV2vAyvNM1D3Kkw==</P><Q>yG42fv8li4nlCZXJT2Fq5X/GJIN8njy1bS9ySHSk8izRI8PLYEa3jQnVbeXnaeK8obaWXpcrw5xliKmfAtHtVQ==</Q><DP>VIsUmlwE+vD3VaNppW4JGQN2mqWlBFQEVUdMO96CwAv1Zp+ord0//hdjxUowd7EY0yyKYfrTcfPMOS32zVRHXw==</DP><DQ>CMochbE2uknPy33QGDUTdQEHdW52tpG++wzLnDXRTfV9Lm5VquEvB3ZY77rXTSNuVkElkvxaJPfk0/tsR7lhCQ==</DQ><InverseQ>E4b9az4rX41zPcH4tYF1FRMM5JQA7OhgExzJFRf6tVCMEDTALousdLGSePidFulowj/VM8YSqs/Azf2cHhTn8Q==</InverseQ><D>U27TWshhyKObENMxBygcVrSSL0E4xKSEJWnDkqe+YZ4/NjK27OYmw1LMFMlCOMW55XFGjuMHZ6Zlil45e6v2mBgluLRjFFOg697+8ejaPmW44Ie/oJnAO+LyHtI5B1v2JM3fmVRybrbAV1BgNugorE9qaZg3NLmNQ2Zt+XJx3SE=</D></RSAKeyValue>";
    }
}
