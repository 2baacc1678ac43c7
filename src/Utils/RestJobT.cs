/*
 * Plain data shapes for the REST calls about the user profile and jobs: each request names the
 * user by UserID, and the create-job and selected-sites requests also carry sites keyed by string.
 * Each response gives a numeric Result with a text Message; the job-status response adds a
 * JobStatus number and a list of job messages.
 */
using System;
using System.Collections.Generic;

namespace brabevel.utils
{
    public class LiveSite
    {
        public string Site;
        public string LiveServer;
        public string LiveCode;
    }

    public class Job
    {
    }

    public class rest_UserProfile_Req
    {
        public string UserID;
    }

    public class rest_JobStatus_Req
    {
        public string UserID;
    }

    public class rest_JobStatus_Res
    {
        public int Result;
        public string Message;
        public int JobStatus;
        public List<string> JobMessages;
    }

    public class rest_WXCreateJob_Req
    {
        public string UserID;
        public Dictionary<string, LiveSite> Sites;
    }

    public class rest_WXCreateJob_Res
    {
        public int Result;
        public string Message;
    }

    public class rest_CloseJob_Req
    {
        public string UserID;
    }

    public class rest_CloseJob_Res
    {
        public int Result;
        public string Message;
    }

    public class rest_SelectedSites_Req
    {
        public string UserID;
        public int Command;
        public Dictionary<string, LiveSite> Sites;
    }

    public class rest_SelectedSite_Res
    {
        public int Result;
        public string Message;
    }
}
