/*
 * Common EventArgs base shared by the level and user progress payloads.
 */
using System;

public class ProgressEventArgs : EventArgs { }
