using System.Linq.Expressions;
using ADODB;
using MqDBTools404;
using MqCenCore;
using MqRulesNET;
using MqUtilsNET;
using MqWebAdapter;
using VNDBUtils;

namespace MqHRITActionExec
{
    public class MqADActionInfo
    {
    }
}
