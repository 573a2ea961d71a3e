/*
 * Holds the tip strings that ApkLoading.ShowRandomTip chooses from.
 */
namespace Assets.Plugins.Scripts.Login
{
    class LoadingTipConst
    {
        public static string[] tipArr = {"世界BOSS会掉落珍稀角色装备", "VIP4开启专属个人BOSS，掉落珍品装备"
            , "装备寻宝是仙戒、仙镯的重要产出途径"
            , "主宰之路可获取大量角色经验", "离线也能获取大量经验"
        };
    }
}
