/*
 * Response types for the remote CBT endpoints, each carrying the raw Status string, plus
 * extensions that judge that status. A response counts as successful only when Status parses as an
 * integer equal to 1. EnsureSuccessStatusCode turns any other value into a CbtException.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DalnoDex.Core.Clients
{
    public class UserResponse : User, ICbtResponse
    {
        public string Status { get; set; }
    }

    public class StatusOnlyResponse : ICbtResponse
    {
        public string Status { get; set; }
    }

    //予約確認通知
    public class ReservationNotificationResponse : StatusOnlyResponse
    {

    }

    //予約評価通知
    public class ReservationRatingResponse : StatusOnlyResponse
    {
        public IList<Models.Examination.Statement> Messages;

        public string Score;

        public PassingStatus PassingStatus;
    }

    public class UploadResponse : StatusOnlyResponse
    {
    }

    public class UploadCheckResponse : StatusOnlyResponse
    {
    }

    public class ResultResponse : ICbtResponse
    {
        public string Type;
        public string Value;
        public int Encrypted;
        public string Status { get; set; }
    }

    public class ExamDataCheckVersionResponse : StatusOnlyResponse
    {
        public ExamDataCheckVersionFile[] Files;
    }
    public class ExamDataCheckVersionFile
    {
        public string Code;
        public string Name;
        public string Hash;
    }

    public class ExamDataDownloadResponse : StatusOnlyResponse
    {
        //ファイルの内容
        public string contents;
    }

    public static class CbtResponseExtensions
    {
        public static bool IsSuccess(this ICbtResponse response)
        {
            // Status "1" passes. Null, "0", "ok" or "1.5" fail, either because TryParse rejects
            // them or because the number is not 1.
            return int.TryParse(response.Status, out var status) && status == 1;
        }

        public static void EnsureSuccessStatusCode(this ICbtResponse response)
        {
            if (response.IsSuccess())
            {
                return;
            }
            // The raw status string is passed along so the caller can see what the server sent.
            throw new CbtException(CbtExceptionType.InvalidStatus, response.Status);
        }
    }
}
