using Schnapp.Editor;
using Xunit;

namespace Schnapp.Tests;

public sealed class RedactionServiceTests
{
    [Theory]
    [InlineData("Kontakt: anna.mueller@example.de")]
    [InlineData("IBAN DE89370400440532013000")]
    [InlineData("Schlüssel: sk-abcdef1234567890")]
    [InlineData("Empfänger: Anna Müller")]
    [InlineData("Anna Müller-Schmidt")]
    [InlineData("Karte 4111 1111 1111 1111")]
    [InlineData("token=a8F3kd92LmQ0zX7wP4rT1vB6nY5cH2gJ")]
    public void FlagsSensitiveText(string text)
    {
        Assert.True(RedactionService.IsSensitive(text));
    }

    [Theory]
    [InlineData("Sehr Geehrte Damen")]
    [InlineData("Vielen Dank")]
    [InlineData("Karte 4111 1111 1111 1112")]
    [InlineData("abcdefghijklmnopqrstuvwxyzabcdefghij")]
    [InlineData("12345678901234567890123456789012345")]
    [InlineData("")]
    [InlineData("   ")]
    public void LeavesOrdinaryTextAlone(string text)
    {
        Assert.False(RedactionService.IsSensitive(text));
    }
}
