/*
 * Checks the text PrintExceptionRec and ToStringRecursive build from an exception chain. It covers
 * the outer message, the inner exception's type, message and stack frame, and the order of outer
 * and inner text. It also covers every member of an aggregate down to a nested inner exception,
 * that the extension and static forms agree, and that null gives empty text.
 */
using System;
using HelperLibrary;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class ExceptionTextTests
    {
        [Fact]
        public void ExceptionText_WithInnerExceptions_IncludesThem()
        {
            const string exMessage = "Sorry for the inconvenience. Please contact your administrator about this problem.";
            Exception thrown;
            // Throwing and catching, rather than just constructing, gives the inner exception a
            // stack trace, so the printed text can name this test method.
            try
            {
                throw new InvalidOperationException("inner failure");
            }
            catch (Exception ex)
            {
                thrown = ex;
            }

            // As App.AppDomain_UnhandledException logs it.
            string text = HelperLibrary.AdvMessageBox.PrintExceptionRec(new HelperLibrary.PException(exMessage, thrown));
            Assert.Contains(exMessage, text);
            Assert.Contains("System.InvalidOperationException", text);
            Assert.Contains("inner failure", text);
            Assert.Contains(nameof(ExceptionText_WithInnerExceptions_IncludesThem), text);
            // The outer message must appear before the inner one, which fixes the chain as printed
            // outermost first.
            Assert.True(text.IndexOf(exMessage) < text.IndexOf("inner failure"));

            // A thrown object that is not an Exception is wrapped twice.
            text = HelperLibrary.AdvMessageBox.PrintExceptionRec(new HelperLibrary.PException(exMessage, new HelperLibrary.PException(Convert.ToString((object)"not an exception"))));
            Assert.Contains("not an exception", text);

            var aggregate = new AggregateException(new Exception("first"), new ArgumentException("second", new TimeoutException("third")));
            string rec = HelperLibrary.ExceptionEx.ToStringRecursive(aggregate);
            Assert.Contains("first", rec);
            Assert.Contains("second", rec);
            Assert.Contains("third", rec);
            // The extension-method forms must give exactly the same text as the static call.
            Assert.Equal(rec, aggregate.ToStringRecursive());
            Assert.Equal(rec, aggregate.PrintExceptionRec());
            // A null exception yields an empty string rather than throwing.
            Assert.Equal("", HelperLibrary.AdvMessageBox.PrintExceptionRec(null));
        }
    }
}
