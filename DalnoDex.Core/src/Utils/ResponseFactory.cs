using System;
using System.Collections.Generic;
using System.Linq;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Models.UserResponse;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// Links the questions of a part to the user's responses in UserData: the saved
    /// QuestionResponses are reused (resume), missing ones are created (first start).
    /// </summary>
    public static class ResponseFactory
    {
        /// <summary>
        /// Shared instance. System.Random is not thread-safe, hence the lock wherever it is used.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Sets Question.QuestionUserResponse, MainStatement.MainStatementUserResponse, each answer's
        /// Response and each choice's Response, and rebuilds UserData.Responses in question order.
        /// With choiceShuffle the choices are also put in their shuffled order (see ChoiceShuffle).
        /// </summary>
        public static void CreateResponses(UserData userData, List<Question> questions, bool choiceShuffle = true)
        {
            // Rebuilt on every call; ResponseIndex is each entry's position in this list.
            userData.Responses = new List<MainStatementUserResponse>();
            foreach (var question in questions)
            {
                // A response already linked to the question wins. Otherwise a saved one is matched
                // by statement id, not by Order.
                var questionResponse = question.QuestionUserResponse ?? FindQuestionResponse(userData.QuestionResponses, question);
                if (questionResponse == null)
                {
                    // New question responses go into UserData.QuestionResponses so they are saved
                    // and found again on resume.
                    questionResponse = new QuestionUserResponse(new List<MainStatementUserResponse>()) { Order = question.Order };
                    userData.QuestionResponses.Add(questionResponse);
                }
                question.QuestionUserResponse = questionResponse;

                foreach (var mainStatement in question.MainStatements)
                {
                    // Matched by StatementId, so a changed Order does not lose saved answers.
                    var mainResponse = questionResponse.MainStatementUserResponses.FirstOrDefault(x => x.StatementId == mainStatement.StatementId);
                    if (mainResponse == null)
                    {
                        mainResponse = new MainStatementUserResponse(new List<IUserResponse>())
                        {
                            StatementId = mainStatement.StatementId,
                            Order = mainStatement.Order,
                        };
                        questionResponse.MainStatementUserResponses.Add(mainResponse);
                    }
                    mainStatement.MainStatementUserResponse = mainResponse;
                    LinkAnswers(mainStatement, mainResponse);
                    // Runs 0, 1, 2 … across the main statements of all questions, in question
                    // order.
                    mainResponse.ResponseIndex = userData.Responses.Count;
                    userData.Responses.Add(mainResponse);
                }
            }

            if (choiceShuffle)
            {
                // Shuffling comes after linking because it reads answer.Response.
                ChoiceShuffle(questions);
            }
        }

        /// <summary>
        /// Numbers the main statements from statementCountOnStart + 1 on (the &lt;Q&gt; of the headers).
        /// </summary>
        public static void UpdateIndex(List<Question> questions, int statementCountOnStart)
        {
            var index = statementCountOnStart;
            foreach (var mainStatement in questions.SelectMany(question => question.MainStatements))
            {
                // With statementCountOnStart = 10 and three main statements, they get 11, 12 and
                // 13.
                mainStatement.TotalMainStatementIndex = ++index;
            }
        }

        /// <summary>
        /// Puts the choices of each answer that asks for it in a random order. The order is kept in
        /// the response (ChoiceShuffledOrder), so a resumed exam and a repeated call show the same order.
        /// </summary>
        public static void ChoiceShuffle(List<Question> questions)
        {
            var answers = questions.SelectMany(question => question.MainStatements)
                .Where(mainStatement => mainStatement.Answers != null)
                .SelectMany(mainStatement => mainStatement.Answers)
                .OfType<ChoicesAnswer>();
            foreach (var answer in answers)
            {
                if (!answer.NeedsChoiceShuffle || answer.Choices == null || !(answer.Response is ChoicesUserResponse response))
                {
                    continue;
                }
                var ids = answer.Choices.Select(choice => choice.Id).ToList();
                // A new order is drawn only when none is saved or the saved ids differ from the
                // current choice ids as a set. A matching saved order is kept, which keeps resumes
                // stable.
                if (response.ChoiceShuffledOrder == null || !response.ChoiceShuffledOrder.OrderBy(x => x).SequenceEqual(ids.OrderBy(x => x)))
                {
                    lock (Random)
                    {
                        response.ChoiceShuffledOrder = ids.OrderBy(_ => Random.Next()).ToList();
                    }
                }
                // The id sets were checked equal above, so every saved id has a matching choice
                // here.
                answer.Choices = response.ChoiceShuffledOrder.Select(id => answer.Choices.First(choice => choice.Id == id)).ToList();
            }
        }

        private static QuestionUserResponse FindQuestionResponse(List<QuestionUserResponse> responses, Question question)
        {
            var statementIds = question.MainStatements.Select(x => x.StatementId).ToList();
            // The first saved response that shares any statement id with the question is taken.
            return responses.FirstOrDefault(response => response.MainStatementUserResponses != null
                && response.MainStatementUserResponses.Any(x => statementIds.Contains(x.StatementId)));
        }

        private static void LinkAnswers(MainStatement mainStatement, MainStatementUserResponse mainResponse)
        {
            if (mainStatement.Answers == null)
            {
                return;
            }
            for (var i = 0; i < mainStatement.Answers.Count; i++)
            {
                var answer = mainStatement.Answers[i];
                if (answer == null)
                {
                    continue;
                }
                // Saved responses are matched to answers by position i, not by id. A null slot is
                // refilled in place so later positions keep their index.
                var userResponse = i < mainResponse.UserResponses.Count ? mainResponse.UserResponses[i] : null;
                if (userResponse == null)
                {
                    userResponse = CreateUserResponse(answer, mainStatement.StatementId);
                    if (i < mainResponse.UserResponses.Count)
                    {
                        mainResponse.UserResponses[i] = userResponse;
                    }
                    else
                    {
                        mainResponse.UserResponses.Add(userResponse);
                    }
                }
                answer.Response = userResponse;

                // ChoiceUserResponse objects are created anew on each call and point at the shared
                // ChoicesUserResponse. The cast relies on a choices answer always holding a
                // ChoicesUserResponse.
                if (answer is ChoicesAnswer choicesAnswer && choicesAnswer.Choices != null)
                {
                    var choicesResponse = (ChoicesUserResponse)userResponse;
                    foreach (var choice in choicesAnswer.Choices)
                    {
                        choice.Response = new ChoiceUserResponse(choice) { Parent = choicesResponse };
                    }
                }
            }
        }

        private static IUserResponse CreateUserResponse(IAnswer answer, string statementId)
        {
            // Any answer that is neither InputAnswer nor SoundAnswer gets a choices response.
            UserResponseBase response = answer switch
            {
                InputAnswer => new InputUserResponse(),
                SoundAnswer => new SoundUserResponse(),
                _ => new ChoicesUserResponse(),
            };
            response.Type = answer.Type;
            response.Order = answer.Order;
            response.ParentStatementId = statementId;
            return response;
        }
    }
}
