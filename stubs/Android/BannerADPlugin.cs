// Stands in for the ad plugin's Java class com.bribemex.BannerADPlugin.BannerADPlugin: an ad service, so it only keeps each banner's key, place and on/off state and reaches no ad network.
namespace com.bribemex.BannerADPlugin
{
    public class BannerADPlugin
    {
        static BannerADPlugin s_instance;

        public string AdMobKey, AdamKey;
        public int AdMobView = -1, AdamView = -1;
        bool adMob, adam;

        public static BannerADPlugin instance()
        {
            if (s_instance == null) s_instance = new BannerADPlugin();
            return s_instance;
        }

        public void InitAdMob(string key, int view) { AdMobKey = key; AdMobView = view; }
        public void InitAdam(string key, int view) { AdamKey = key; AdamView = view; }
        public void OnAdMob() { adMob = true; }
        public void OffAdMob() { adMob = false; }
        public bool GetActiveAdMob() { return adMob; }
        public void OnAdam() { adam = true; }
        public void OffAdam() { adam = false; }
        public bool GetActiveAdam() { return adam; }
        public void RemoveAll() { adMob = false; adam = false; }
    }
}
