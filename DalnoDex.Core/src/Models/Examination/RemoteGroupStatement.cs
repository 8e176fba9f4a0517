/*
 * A GroupStatement that keeps its DataPartedService so its questions can be fetched again.
 */
using DalnoDex.Core.Services.Examination;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalnoDex.Core.Models.Examination;

public class RemoteGroupStatement(string groupStatementId, IEnumerable<Question> questions, DataPartedService service) : GroupStatement(groupStatementId, questions)
{
    private readonly DataPartedService _service = service;

    /// <summary>
    /// Returns a new instance with the same id and service and leaves this one unchanged, so
    /// callers must keep the result.
    /// </summary>
    public async Task<RemoteGroupStatement> UpdateAsync()
    {
        var newQuestions = await _service.FetchQuestionsAsync(null);
        return new RemoteGroupStatement(GroupStatementId, newQuestions, _service);
    }
}
