/*
 * Carries a BOT overflow notification: the event args hold a slide name and slide format, both
 * fixed at construction and exposed read-only. The delegate follows the usual sender-plus-args
 * event signature.
 */
using System;

namespace Converter;

public class CBOTOverflowEventArg:EventArgs
{
    string _slidename;
    SlideConverterManagedInterface.SlideFormat _format;
    public CBOTOverflowEventArg(string slidename, SlideConverterManagedInterface.SlideFormat format)
    {
        _slidename = slidename;
        _format = format;
    }

    public string Slidename
    {
        get { return _slidename; }
    }

    public SlideConverterManagedInterface.SlideFormat Format
    {
        get { return _format; }
    }
}

public delegate void DBOTOverflowEventHandler(object sender, CBOTOverflowEventArg e);
