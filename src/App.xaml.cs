using System.Windows;

namespace SwatLogSweep {
    public partial class App : Application {
    }
}
