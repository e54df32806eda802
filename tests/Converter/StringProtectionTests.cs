using System;
using Converter.Common;
using Xunit;

public class StringProtectionTests
{
    [Fact]
    public void ProtectedTextIsUnreadableAndComesBackWhole()
    {
        Assert.True(StringProtection.Protect("s3cret pass", out string protectedText));
        Assert.DoesNotContain("s3cret", protectedText);
        Assert.True(StringProtection.Unprotect(protectedText, out string plain));
        Assert.Equal("s3cret pass", plain);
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
