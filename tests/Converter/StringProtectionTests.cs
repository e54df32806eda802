using System;
using Converter.Common;
using Xunit;

/// <summary>
/// Mono creates the user's protection key at its first use; tests that protect text run one at a
/// time, so two of them never create it at once.
/// </summary>
[Collection("StringProtection")]
public class StringProtectionTests
{
    [Fact]
    public void ProtectedTextIsUnreadableAndComesBackWhole()
    {
        Assert.True(StringProtection.Protect("s3cret pass", out string protectedText));
        Assert.DoesNotContain("s3cret", protectedText);
        Assert.True(StringProtection.Unprotect(protectedText, out string plain));
        Assert.Equal("s3cret pass", plain);
        // accented text comes back whole too
        Assert.True(StringProtection.Protect("sécret päss", out protectedText));
        Assert.True(StringProtection.Unprotect(protectedText, out plain));
        Assert.Equal("sécret päss", plain);
    }

    [Fact]
    public void TextThatWasNotProtectedIsRefused()
    {
        // Base64, but not protected data: refused with an empty result.
        Assert.False(StringProtection.Unprotect(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }), out string plain));
        Assert.Equal("", plain);
        // Not Base64 at all (e.g. a password stored in plain text): refused too.
        Assert.False(StringProtection.Unprotect("not base64!", out plain));
        Assert.Equal("", plain);
    }
}
