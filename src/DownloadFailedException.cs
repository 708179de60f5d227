using System;

public class DownloadFailedException : Exception
{
}
