using System;
using System.Windows.Documents;

namespace jp.seldarix.telledex.textalk
{
    /// <summary>
    /// 検索の条件
    /// </summary>
    [Flags]
    public enum FindOptions
    {
        None = 0,
        MatchCase = 1   // 大文字と小文字を区別する
    }

    /// <summary>
    /// FlowDocument の中を文書の先頭から順に検索・置換する
    /// </summary>
    public class FindAndReplaceManager
    {
        private TextPointer currentPosition;

        public FindAndReplaceManager(FlowDocument inputDocument)
        {
            this.currentPosition = inputDocument.ContentStart;
        }

        /// <summary>
        /// 今の位置から次に一致する範囲を返す。最後の一致より後ならnull
        /// </summary>
        public TextRange FindNext(string input, FindOptions findOptions)
        {
            StringComparison comparison = (findOptions & FindOptions.MatchCase) == FindOptions.MatchCase
                ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            while (currentPosition != null)
            {
                if (currentPosition.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string textRun = currentPosition.GetTextInRun(LogicalDirection.Forward);
                    int index = textRun.IndexOf(input, comparison);
                    if (index >= 0)
                    {
                        TextPointer start = currentPosition.GetPositionAtOffset(index);
                        TextPointer end = start.GetPositionAtOffset(input.Length);
                        currentPosition = end;
                        return new TextRange(start, end);
                    }
                }
                currentPosition = currentPosition.GetNextContextPosition(LogicalDirection.Forward);
            }
            return null;
        }

        /// <summary>
        /// 次に一致する範囲を置換して、置換した範囲を返す。見つからなければnull
        /// </summary>
        public TextRange Replace(string input, string replacement, FindOptions findOptions)
        {
            TextRange textRange = FindNext(input, findOptions);
            if (textRange != null)
            {
                textRange.Text = replacement;
                // 置換した文字列の後から続ける
                currentPosition = textRange.End;
            }
            return textRange;
        }

        /// <summary>
        /// 今の位置から後の一致をすべて置換して、その数を返す
        /// </summary>
        public int ReplaceAll(string input, string replacement, FindOptions findOptions, Action<TextRange> action)
        {
            int count = 0;
            TextRange textRange = Replace(input, replacement, findOptions);
            while (textRange != null)
            {
                action(textRange);
                count++;
                textRange = Replace(input, replacement, findOptions);
            }
            return count;
        }
    }
}
