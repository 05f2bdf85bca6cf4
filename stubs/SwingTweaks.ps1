# Stand-in for the real SwingTweaks.ps1, which this repository does not hold: it only says that
# it ran, and from where, and marks its window as shown, as the real script does.
Write-Output "SwingTweaks.ps1 stand-in ran from $PSScriptRoot"
$env:SWING_WINDOW_SHOWN = '1'
