using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obvaza.Bluetooth;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for TriggerView.xaml
    /// </summary>
    public partial class TriggerView : Page
    {
        public int numberOfPumps;

        public DependencyProperty HorizontalContentAlignment { get; private set; }

        public TriggerView()
        {
            this.Resources.MergedDictionaries.Add(MainWindow.dict);
            InitializeComponent();
            generate_columns();
        }

        private void generate_columns()
        {
            Style ctrstyle = new Style();

            TriggerSummary.Columns.Clear();

            ctrstyle.Setters.Add(new Setter(TextBox.TextAlignmentProperty, TextAlignment.Center));

            DataGridTextColumn dgInput = new DataGridTextColumn();

            dgInput.Header = MainWindow.dict["Input"];
            dgInput.Binding = new Binding("Input");
            dgInput.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            dgInput.CellStyle = ctrstyle;
            dgInput.IsReadOnly = true;
            TriggerSummary.Columns.Add(dgInput);

            DataGridTextColumn dgPumpNo = new DataGridTextColumn();

            dgPumpNo.Header = MainWindow.dict["PumpNo"];
            dgPumpNo.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            dgPumpNo.Binding = new Binding("PumpNo");
            dgPumpNo.CellStyle = ctrstyle;
            dgPumpNo.IsReadOnly = true;
            TriggerSummary.Columns.Add(dgPumpNo);

            DataGridTextColumn dgSpeed = new DataGridTextColumn();

            dgSpeed.Header = MainWindow.dict["Speed"];
            dgSpeed.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            dgSpeed.Binding = new Binding("Speed");
            dgSpeed.CellStyle = ctrstyle;
            dgSpeed.IsReadOnly = true;
            TriggerSummary.Columns.Add(dgSpeed);

            DataGridTextColumn dgCount = new DataGridTextColumn();

            dgCount.Header = MainWindow.dict["PulseCount"];
            dgCount.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            dgCount.Binding = new Binding("PulseCount");
            dgCount.CellStyle = ctrstyle;
            dgCount.IsReadOnly = true;
            TriggerSummary.Columns.Add(dgCount);

            DataGridTextColumn dgRunDose = new DataGridTextColumn();

            dgRunDose.Header = MainWindow.dict["RunTimeDose"];
            dgRunDose.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            dgRunDose.Binding = new Binding("RunTime");
            dgRunDose.CellStyle = ctrstyle;
            dgRunDose.IsReadOnly = true;
            TriggerSummary.Columns.Add(dgRunDose);

            DataGridTextColumn dgDelay = new DataGridTextColumn();

            dgDelay.Header = MainWindow.dict["Delay"];
            dgDelay.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            dgDelay.Binding = new Binding("Delay");
            dgDelay.CellStyle = ctrstyle;
            dgDelay.IsReadOnly = true;
            TriggerSummary.Columns.Add(dgDelay);
        }

        public void PrepareTriggerSummary(int prog)
        {
            PumpConfig pumpConfig;
            TriggerSummary.Items.Clear();
            ProgramNo.Text = prog.ToString();
            prog--;
            for (int j = 0; j < PeltaTecIF.MAX_TRIGGERS; j++)
            {
                for (int i = 0; i < numberOfPumps; i++)
                {
                    pumpConfig = MainWindow.deviceData.mProgramData[prog, j].mPump[i];
                    int speed = MainWindow.deviceData.mGlobal2.mPumpSpeed[i];
                    int count = MainWindow.deviceData.mProgramData[prog, j].mPulseCount;
                    string name = MainWindow.deviceData.mPumpName[i].mPumpName;
                    if (pumpConfig.mEnabled != 0)
                    {
                        TriggerSummary.Items.Add(new TrigerItem(j + 1, i + 1, name, speed, count, pumpConfig.mRunMinutes, pumpConfig.mRunSeconds, pumpConfig.mDelayMinutes, pumpConfig.mDelaySeconds));
                    }

                }
            }
        }
    }

    public class TrigerItem
    {
        public String Input { get; set; }
        public String PumpNo { get; set; }
        public String Speed { get; set; }
        public String PulseCount { get; set; }
        public String RunTime { get; set; }
        public String Delay { get; set; }

        public TrigerItem(int input, int pump, string pumpName, int speed, int pulseCount, int runTimeMin, int runTimeSecs, int delayMin, int delaySecs)
        {
            Input = input.ToString();
            if (pumpName == "")
            {
                PumpNo = pump.ToString("D2");
            }
            else
            {
                PumpNo = pump.ToString("D2") + " (" + pumpName + ")";
            }
            Speed = speed.ToString() + "%";
            PulseCount = pulseCount.ToString();
            Delay = delayMin.ToString("00") + "m : " + delaySecs.ToString("00") + "s";
            if (MainWindow.deviceData.mPumpCalibration.mPump[pump - 1].mPumpCalVol != 0)
            {
                float rundose;
                rundose = (runTimeMin * 256) + runTimeSecs;
                if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)
                {
                    RunTime = ((int)rundose).ToString("0") + " ml";
                }
                else
                {
                    RunTime = (rundose / 100).ToString("0.00") + " fl oz";
                }
            }
            else
            {
                RunTime = runTimeMin.ToString("00") + "m : " + runTimeSecs.ToString("00") + "s";
            }
        }
        public TrigerItem(int input, int pump, int speed, int pulseCount, int rundose, int delayMin, int delaySecs)
        {
            Input = input.ToString();

            PumpNo = pump.ToString();

            Speed = speed.ToString() + "%";
            PulseCount = pulseCount.ToString();
            Delay = delayMin.ToString("00") + "m : " + delaySecs.ToString("00") + "s";

            if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)
            {
                RunTime = rundose.ToString() + "ml";
            }
            else
            {
                RunTime = ((float)rundose / 100).ToString() + "fl oz";
            }

        }
    }

    public class LevelItem
    {
        public String PumpNo { get; set; }
        public String Speed { get; set; }

        public String Actuation { get; set; }

        public String RunTime { get; set; }
        public String Delay { get; set; }

        public LevelItem(int pump, string pumpName, int speed, int actuation, float volume, int runTimeMin, int runTimeSecs, int delayMin, int delaySecs)
        {
            if (pumpName == "")
            {
                PumpNo = pump.ToString("D2");
            }
            else
            {
                PumpNo = pump.ToString("D2") + " ("+ pumpName + ")";
            }
            Speed = speed.ToString() + "%";
            Actuation = (actuation + 1).ToString();
            Delay = delayMin.ToString("00") + "m : " + delaySecs.ToString("00") + "s";
            
            if( MainWindow.deviceData.mPumpCalibration.mPump[pump-1].mPumpCalVol != 0 )
            {
                if (MainWindow.deviceData.mGlobal1.mLang != (byte)MainWindow.Language.eNG_US)
                {
                    RunTime = runTimeMin.ToString("0.00") + " ml";
                }
                else
                {
                    RunTime = volume.ToString("0.00") + " fl oz";
                }
            }
            else
            {
                RunTime = runTimeMin.ToString("00") + "m : " + runTimeSecs.ToString("00") + "s";
            }
        }
        public LevelItem( int pump, int speed, int actuation, int rundose, int delayMin, int delaySecs)
        {
            PumpNo = pump.ToString();
            
            Speed = speed.ToString() + "%";
            Actuation = actuation.ToString();
            Delay = delayMin.ToString("00") + "m : " + delaySecs.ToString("00") + "s";
            
                RunTime = rundose.ToString() + "ml";
            
        }
    }
}
