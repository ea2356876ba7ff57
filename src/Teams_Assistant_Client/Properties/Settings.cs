namespace Teams_Assistant_Client.Properties {
    
    /// <summary>
    /// This type is separate from IxsaTra.Properties.Settings and declares no settings of its own.
    /// </summary>
    public sealed class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
