/*
 * Holds one file name, set in the constructor and exposed read-only through FileName.
 */
namespace RobotDK {
    
    public class MostRecentFile {
        
        private string fileName;
        
        #region 属性
        public string FileName {
            get {
                return fileName;
            }
        }
        #endregion
        #region 方法
        public MostRecentFile(string fileName) {
            this.fileName = fileName;
        }
        #endregion
    }
}
