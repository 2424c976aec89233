using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
	private static global::System.Resources.ResourceManager resourceMan;
	private static global::System.Globalization.CultureInfo resourceCulture;
	internal LocalizedStrings()
	{
	}
	internal static global::System.Resources.ResourceManager ResourceManager
	{
		get
		{
			if (object.ReferenceEquals(LocalizedStrings.resourceMan, null))
			{
				global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager(StringDecoder.GetString(279179554), typeof(LocalizedStrings).Assembly);
				LocalizedStrings.resourceMan = resourceManager;
			}
			return LocalizedStrings.resourceMan;
		}
	}
	internal static global::System.Globalization.CultureInfo Culture
	{
		get
		{
			return LocalizedStrings.resourceCulture;
		}
		set
		{
			LocalizedStrings.resourceCulture = value;
		}
	}
	internal static string LocalizedText001
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179486), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText002
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179493), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText003
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179402), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText004
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179434), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText005
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179343), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText006
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179350), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText007
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179390), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText008
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179270), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText009
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179307), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText010
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179214), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText011
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179220), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText012
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179254), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText013
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179164), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText014()
	{
		return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179199), LocalizedStrings.resourceCulture);
	}
	internal static string LocalizedText015
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179085), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText016
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179096), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText017
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179108), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText018
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179020), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText019
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179029), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText020
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279179071), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText021
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178951), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText022
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178984), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText023
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178994), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText024
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178910), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText025
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178920), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText026
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178928), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText027
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178839), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText028
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178850), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText029
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178866), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText030
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178754), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText031
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178797), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText032
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178700), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText033
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178735), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText034
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178748), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText035
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178629), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText036
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178644), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText037
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178683), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText038
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178563), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText039
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178603), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText040
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178611), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText041
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178525), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText042
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178529), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText043
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178440), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText044
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178478), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText045
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178484), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText046
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178390), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText047
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178429), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText048
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178306), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText049
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178344), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText050
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178252), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText051
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178286), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText052
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178290), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText053
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178200), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText054
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178210), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText055
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178116), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText056
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178148), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText057
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178054), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText058
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178083), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText059
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178096), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText060
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178002), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText061
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279178034), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText062
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177937), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText063
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177983), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText064
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177885), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText065
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177918), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText066
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177793), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText067
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177836), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText068
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177740), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText069
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177771), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText070
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177781), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText071
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177685), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText072
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177715), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText073
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177621), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText074
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177651), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText075
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177561), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText076
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177599), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText077
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177481), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText078
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177519), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText079
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177521), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText080
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177433), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText081
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177465), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText082
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177349), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText083
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177389), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText084
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177291), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText085
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177323), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText086
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177336), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText087
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177221), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText088
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177253), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText089
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177167), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText090
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177172), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText091
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177215), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText092
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177089), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText093
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177128), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText094
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177039), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText095
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177046), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText096
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177076), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText097
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177006), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText098
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279177014), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText099
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176919), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText100
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176951), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText101
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176857), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText102
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176893), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText103
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176799), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText104
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176800), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText105
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176710), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText106
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176751), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText107
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176762), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText108
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176642), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText109
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176680), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText110
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176589), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText111
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176600), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText112
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176638), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText113
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176513), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText114
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176546), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText115
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176457), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText116
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176489), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText117
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176390), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText118
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176401), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText119
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176438), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText120
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176350), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText121
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176362), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText122
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176373), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText123
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176281), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText124
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176293), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText125
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176203), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText126
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176214), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText127
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176225), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText128
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176134), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText129
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176170), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText130
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176182), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText131
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176064), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText132
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176107), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText133
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176115), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText134
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176027), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText135
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279176036), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText136
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175946), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText137
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175958), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText138
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175998), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText139
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175872), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText140
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175911), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText141
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175923), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText142
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175828), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText143
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175861), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText144
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175745), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText145
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175782), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText146
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175792), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText147
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175709), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText148
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175723), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText149
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175734), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText150
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175645), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText151
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175656), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText152
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175664), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText153
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175578), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText154
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175584), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText155
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175500), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText156
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175511), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText157
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175520), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText158
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175432), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText159
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175470), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText160
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175482), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText161
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175390), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText162
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175396), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText163
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175306), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText164
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175339), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText165
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175245), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText166
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175248), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText167
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175283), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText168
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175188), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText169
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279175222), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText170
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158743), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText171
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158779), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText172
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158686), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText173
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158689), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText174
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158596), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText175
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158635), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText176
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158539), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText177
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158575), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText178
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158576), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText179
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158506), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText180
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158411), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText181
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158419), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText182
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158454), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText183
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158364), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText184
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158398), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText185
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158299), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText186
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158333), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText187
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158233), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText188
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158266), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText189
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158145), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText190
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158179), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText191
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158082), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText192
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158123), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText193
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158025), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText194
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279158053), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText195
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157959), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText196
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157990), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText197
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157919), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText198
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157944), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText199
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157846), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText200
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157872), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText201
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157803), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText202
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157700), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText203
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157731), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText204
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157662), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText205
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157682), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText206
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157607), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText207
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157508), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText208
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157560), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText209
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157487), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText210
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157382), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText211
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157432), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText212
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157334), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText213
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157372), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText214
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157249), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText215
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157284), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText216
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157197), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText217
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157204), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText218
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157245), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText219
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157127), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText220
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157166), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText221
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157176), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText222
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157057), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText223
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157100), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText224
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157112), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText225
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156992), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText226
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157038), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText227
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279157051), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText228
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156929), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText229
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156973), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText230
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156986), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText231
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156868), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText232
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156910), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText233
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156920), LocalizedStrings.resourceCulture);
		}
	}
	internal static string LocalizedText234
	{
		get
		{
			return LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279156806), LocalizedStrings.resourceCulture);
		}
	}
}
