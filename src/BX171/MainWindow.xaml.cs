/*
 * Shows the main window, which binds to a MainWindowViewModel built with this window's dispatcher
 * and the shared MahApps dialog coordinator. Button and drop-down events are passed on to that
 * view model. The window also exports the view model's TestDatas to an .xls workbook through NPOI.
 * SettingDialog calls back into the public CloseSettingDialog, Setting and ShowTime methods, so
 * the dialog reaches the view model only through this window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace BX171;

/// <summary>
/// Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow : MetroWindow
{
    private MainWindowViewModel vm;

    public MainWindow()
    {
        vm = new MainWindowViewModel(Dispatcher, DialogCoordinator.Instance);
        // DataContext is set before InitializeComponent, so the bindings that the XAML creates
        // find the view model as soon as they are loaded.
        DataContext = vm;
        InitializeComponent();
    }

    public async void CloseSettingDialog(CustomDialog customDialog)
    {
        await this.HideMetroDialogAsync(customDialog);
    }

    private async void SettingButton_OnClick(object sender, RoutedEventArgs e)
    {
        var dialog = new SettingDialog(this);
        await this.ShowMetroDialogAsync(dialog);
    }

    private void ExportToExcel_OnClick(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog();
        dialog.Filter = "excel files(*.xls)|*.xls";
        // The suggested name ends in a yyMMdd_HHmmss timestamp, so exports made in different
        // seconds get different default names.
        dialog.FileName = $"лидер01 экспорт данных {DateTime.Now:yyMMdd_HHmmss}.xls";
        dialog.DefaultExt = "xls";
        dialog.AddExtension = true;
        dialog.RestoreDirectory = true;

        var result = dialog.ShowDialog();

        // ShowDialog returns a nullable bool. Only true, meaning the user confirmed a file, leads
        // to an export.
        if (result.HasValue && result.Value)
        {
            var dataList = vm.TestDatas;
            //创建工作簿
            var workbook = new HSSFWorkbook();
            //创建一个sheet
            var sheet = workbook.CreateSheet("спецификация1");
            //当前页的数据量
            var i = 0;
            //创建第一行（也可以称为表头）
            var row1 = sheet.CreateRow(i);
            //创建一个单元格，并手动输入值
            row1.CreateCell(0).SetCellValue("номер записи");
            row1.CreateCell(1).SetCellValue("время");
            row1.CreateCell(2).SetCellValue("концентрация");
            row1.CreateCell(3).SetCellValue("состояние");

            // Row 0 holds the header, so data rows start at index 1. The same counter is written
            // as the record number, so the first item is numbered 1, the second 2, and so on.
            i++;

            foreach (var data in dataList)
            {
                var row = sheet.CreateRow(i);
                row.CreateCell(0).SetCellValue(i);
                row.CreateCell(1).SetCellValue(data.DateTime.ToString("yy-MM-dd HH:mm:ss"));
                // The density goes in as text rounded to one decimal place, for example 12.34
                // becomes "12.3", so Excel sees a string and not a number.
                row.CreateCell(2).SetCellValue(data.Desity.ToString("F1"));
                // A new DeviceStateConverter is created for each row. It is called with a null
                // parameter and a null culture, and its result is written through ToString.
                row.CreateCell(3).SetCellValue(new DeviceStateConverter().Convert(data.DeviceState, typeof(string), null,
                    null).ToString());
                i++;
            }

            //将Excel写入你选择的目录文件中
            using (var file = new FileStream(dialog.FileName, FileMode.Create, System.IO.FileAccess.Write))
            {
                // Because the stream was opened with FileMode.Create, an existing file at that
                // path is overwritten. The using block disposes the stream after the write.
                workbook.Write(file);
            }
        }
    }

    public void Setting(string comPort, int captureFrequency)
    {
        vm.Setting(comPort, captureFrequency);
    }

    private void BeginUpoad_OnClick(object sender, RoutedEventArgs e)
    {
        vm.BeginUpload();
    }

    private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
    {
        vm.RefreshComPorts();
    }

    public void ShowTime(string comPort)
    {
        vm.ShowTime(comPort);
    }
}
