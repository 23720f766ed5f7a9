/*
 * Checks how DynamicQueryViewModel turns a host reply into error text, and how
 * PromptHeaderViewModel builds a list prompt's query value and forgets it when the prompt is
 * replaced.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Rad.DotNetCtrls.ViewModel;
using Xunit;

namespace RadDotNetCtrls.Tests
{
    /// <summary>
    /// J27, where its view models need no WPF (which Mono lacks): the host's reply to RUN and
    /// CLEAR, and the value a list prompt puts in the query.
    /// </summary>
    public class DynamicQueryTests
    {
        private static string ReplyErrors(string reply)
        {
            // The parser is private, so it is found by name with instance and non-public flags; if
            // it is renamed, GetMethod returns null and every test using this helper fails.
            MethodInfo parse = typeof(DynamicQueryViewModel).GetMethod("GetRPCQueryResponse", BindingFlags.Instance | BindingFlags.NonPublic);
            return (string)parse.Invoke(new DynamicQueryViewModel(), new object[] { reply });
        }

        private static PromptViewModel ListPrompt(string id, params string[] values)
        {
            return new PromptViewModel
            {
                ID = id,
                DATA_TYPE = "LIST",
                ListValue = new ObservableCollection<ListValueViewModel>(values.Select(value => new ListValueViewModel { Id = value, Value = value }))
            };
        }

        [Fact]
        public void J27_FailedReplyWithoutErrorsIsNoSuccess()
        {
            Assert.Equal("", ReplyErrors("1^0~"));
            // Error text after the tilde is split on semicolons and returned one item per line,
            // without the space after each separator.
            Assert.Equal("Bad date\nMissing name", ReplyErrors("1^1~Bad date; Missing name"));
            // A failure flag with nothing after the tilde must still give non-empty text, so
            // callers do not read it as success.
            Assert.NotEqual("", ReplyErrors("1^1~"));
        }

        [Fact]
        public void J27_NewListPromptDropsPreviousSelection()
        {
            PromptHeaderViewModel header = new PromptHeaderViewModel { Prompt = ListPrompt("5", "A", "B") };
            // With no explicit selection, the query holds the prompt ID and the first list value,
            // each followed by a caret.
            Assert.Equal("5^A^", header.GetPromptValue().Query);

            header.Prompt = ListPrompt("6", "C");

            // Replacing the prompt must drop the earlier value instead of carrying A into prompt
            // 6.
            Assert.Null(header.GetPromptValue());
        }
    }
}
