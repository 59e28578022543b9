/*
 * Checks HallowJS and the login filters without a network: the exact encoded text, decoding it
 * back, and the rejection of malformed input. The assembly attribute below runs all test classes
 * one at a time, because the client and server tests share static state.
 */
using System;
using Commons;
using Microsoft.JScript;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HallowTests
{
    public class WireFormatTests
    {
        [Fact]
        public void LoginPacketsRoundTrip()
        {
            // As PacketProcessor.Login builds it.
            JSObject dPack = new JSObject();
            JSObject dData = new JSObject();
            // ChatTXT keeps the quote and the backslash because both are printable. Encode escapes
            // them as \" and \\, and Decode restores them.
            dData["username"] = Filters.ChatTXT("te\"st\\");
            dData["password"] = "test";
            dPack["CMD"] = "LOGIN";
            dPack["VAL"] = dData;
            string text = new HallowJS().Encode(dPack);
            Assert.Equal("{\"CMD\":\"LOGIN\",\"VAL\":{\"username\":\"te\\\"st\\\\\",\"password\":\"test\"}}", text);

            JSObject packet = (JSObject)new HallowJS().Decode(text);
            Assert.Equal("LOGIN", packet["CMD"]);
            Assert.Equal("te\"st\\", ((JSObject)packet["VAL"])["username"]);
            Assert.Equal(typeof(System.Reflection.Missing), packet["NONE"].GetType());

            // As ClientWrapper.Login answers and PacketProcessor reads it.
            JSObject reply = new JSObject();
            reply["CMD"] = "LOGIN_RET";
            reply["VAL"] = true;
            // true is written bare and read back as the string "true". The spaces around the text
            // are skipped.
            JSObject read = (JSObject)new HallowJS().Decode(" " + new HallowJS().Encode(reply) + " ");
            Assert.Equal("true", (string)read["VAL"]);
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"CMD\":\"LOG")]
        [InlineData("{\"CMD\":\"LOGIN\"")]
        [InlineData("{\"CMD\":\"LOGIN\"}}")]
        [InlineData("{\"CMD\" \"LOGIN\"}")]
        public void MalformedTextThrows(string text)
        {
            Assert.ThrowsAny<Exception>(() => new HallowJS().Decode(text));
        }

        [Fact]
        public void LoginFilters()
        {
            // The tab, backspace, DEL, NUL and the non-ASCII é are all dropped.
            Assert.Equal("ab c~", Filters.ChatTXT("a\tb\b c\u007f~\0é"));
            Assert.Equal("", Filters.ChatTXT("\b"));
            Assert.Equal("098f6bcd4621d373cade4e832627b4f6", Filters.md5("test"));
            Assert.Equal("***", Filters.Mask("abc", "*"));
        }
    }
}
