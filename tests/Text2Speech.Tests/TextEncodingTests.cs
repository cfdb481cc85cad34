/*
 * Checks that, for one Japanese text saved as Shift_JIS, UTF-8 without a byte order mark, EUC-JP,
 * ISO-2022-JP and UTF-16LE with a byte order mark, the encoding TextEncoding.GetCode picks from
 * the bytes decodes them back to that text.
 */
using System.Linq;
using System.Text;
using jp.seldarix.telledex.textalk;
using Xunit;

namespace jp.seldarix.telledex.Tests
{
    public class TextEncodingTests
    {
        [Fact]
        public void GetCode_DecodesEachEncodingBackToTheText()
        {
            // Kanji, kana, ASCII and CRLF together make each encoding's bytes differ.
            const string text = "日本語のテキストです。カタカナもABCも読みます。\r\n";
            // Only the UTF-16 file carries a byte order mark.
            byte[][] files =
            {
                Encoding.GetEncoding("shift_jis").GetBytes(text),
                new UTF8Encoding(false).GetBytes(text),
                Encoding.GetEncoding("euc-jp").GetBytes(text),
                Encoding.GetEncoding("iso-2022-jp").GetBytes(text),
                Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray(),
            };

            foreach (byte[] file in files)
            {
                // GetString keeps a byte order mark as U+FEFF
                Assert.Equal(text, TextEncoding.GetCode(file).GetString(file).TrimStart('\uFEFF'));
            }
        }
    }
}
